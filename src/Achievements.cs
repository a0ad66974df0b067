/// <summary>
/// Holds achievement identifiers as public string constants, so other code can name an achievement
/// by a field instead of repeating the literal. The class has no methods, state or instances, and
/// nothing here checks the values against each other or against any outside list.
/// </summary>
public class Achievements
{
	/// <summary>
	/// These are const fields, so each value is copied into every compiled caller at build time;
	/// changing a value only takes effect once every assembly that reads it is rebuilt. Two
	/// constants holding the same string could not be told apart at runtime, because callers see
	/// only the string.
	/// </summary>
	public const string STF_ROOKIE = "ACHIEVEMENT_ID_ROOKIE";

	public const string STF_COFFEE_BREAK = "ACHIEVEMENT_ID_COFFEE_BREAK";

	public const string STF_TEA_PARTY = "ACHIEVEMENT_ID_TEA_PARTY";

	public const string STF_DONUT_WORRY_BE_HAPPY = "ACHIEVEMENT_ID_DONUT_WORRY_BE_HAPPY";

	public const string STF_FROZEN_LOVE = "ACHIEVEMENT_ID_FROZEN_LOVE";

	public const string STF_SANDWICH_CLUB = "ACHIEVEMENT_ID_SANDWICH_CLUB";

	public const string STF_TOMATO_FEST = "ACHIEVEMENT_ID_TOMATO_FEST";

	public const string STF_BARISTA = "ACHIEVEMENT_ID_BARISTA";

	public const string STF_TEA_AMO = "ACHIEVEMENT_ID_TEA_AMO";

	public const string STF_PASTRY_CHEF = "ACHIEVEMENT_ID_PASTRY_CHEF";

	public const string STF_SCOOP_DOGG = "ACHIEVEMENT_ID_SCOOP_DOGG";

	public const string STF_SOUPER_BOWL = "ACHIEVEMENT_ID_SOUPER_BOWL";

	public const string STF_FAST_HANDS = "ACHIEVEMENT_ID_FAST_HANDS";

	public const string STF_FLIPPER = "ACHIEVEMENT_ID_FLIPPER";

	public const string STF_NEAT_FREAK = "ACHIEVEMENT_ID_NEAT_FREAK";

	public const string STF_SWAP_FOR_COFFEE = "ACHIEVEMENT_ID_SWAP_FOR_COFFEE";

	public const string STF_DONUT_HUNT = "ACHIEVEMENT_ID_DONUT_HUNT";

	public const string STF_BLENDER = "ACHIEVEMENT_ID_BLENDER";

	public const string STF_CHEFS_KNIVES = "ACHIEVEMENT_ID_CHEFS_KNIVES";

	public const string STF_SWEET_THREES = "ACHIEVEMENT_ID_SWEET_THREES";

	public const string STF_COOKIE_MONSTER = "ACHIEVEMENT_ID_COOKIE_MONSTER";

	public const string STF_ICEBREAKER = "ACHIEVEMENT_ID_ICEBREAKER";

	public const string STF_JELLY_POP = "ACHIEVEMENT_ID_JELLY_POP";

	public const string STF_BRAIN_FREEZE = "ACHIEVEMENT_ID_BRAIN_FREEZE";

	/// <summary>
	/// The value here is the field name itself and does not carry the prefix the other values
	/// share, so code that builds or parses these strings by that prefix would treat this one
	/// differently.
	/// </summary>
	public const string STF_DOUBLE_FLAVOUR = "STF_DOUBLE_FLAVOUR";

	public const string STF_THE_MEXICAN = "ACHIEVEMENT_ID_THE_MEXICAN";

	public const string STF_DOUBLE_BAKER = "ACHIEVEMENT_ID_DOUBLE_BAKER";

	public const string STF_BOLD_SOUP = "ACHIEVEMENT_ID_BOLD_SOUP";

	public const string STF_WAKE_UP = "ACHIEVEMENT_ID_WAKE_UP";

	public const string STF_QUICK_CHEF = "ACHIEVEMENT_ID_QUICK_CHEF";

	public const string STF_Z_REPORT = "ACHIEVEMENT_ID_Z_REPORT";

	public const string STF_CHEFS_TREAT = "ACHIEVEMENT_ID_CHEFS_TREAT";

	public const string STF_OVERTIME = "ACHIEVEMENT_ID_OVERTIME";
}
