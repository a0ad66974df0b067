/*
 * Holds sprite references assigned on the component and maps enum values to them: a map icon per
 * goal type and an icon per power-up type.
 */
using UnityEngine;

public class UIResources : MonoBehaviour
{
	public Sprite gloveIcon;
	public Sprite spongeIcon;
	public Sprite spatulaIcon;
	public Sprite knifeIcon;
	public Sprite mixerIcon;

	public Sprite offLevelBgSprite;
	public Sprite regularLevelBgSprite;
	public Sprite bossLevelBgSprite;

	public Sprite mapLevelIconChef;
	public Sprite mapLevelIconCola;
	public Sprite mapLevelIconCookie;
	public Sprite mapLevelIconCupcake;
	public Sprite mapLevelIconDonut;
	public Sprite mapLevelIconToast;
	public Sprite mapLevelIconTortilla;
    public Sprite mapLevelIconToGo;
    public Sprite mapLevelIconPizza;
    public Sprite mapLevelIconCover;

	/// <summary>
	/// PackedItems and any goal type without a case both return the chef icon.
	/// </summary>
	public Sprite MapLevelIconForGoalType(GoalType goalType)
	{
		switch (goalType) 
		{
			case GoalType.Bottles:
				return mapLevelIconCola;

			case GoalType.CupCakes:
				return mapLevelIconCupcake;

			case GoalType.ClearTiles:
				return mapLevelIconTortilla;

			case GoalType.CookieDrop:
				return mapLevelIconCookie;

			case GoalType.PackedItems:
				return mapLevelIconChef;

			case GoalType.PieceCollect:
				return mapLevelIconDonut;

			case GoalType.Toasts:
				return mapLevelIconToast;
			
			case GoalType.ToGoCollect:
				return mapLevelIconToGo;
            
            case GoalType.PizzaSliceCollect:
                return mapLevelIconPizza;

            default:
				return mapLevelIconChef;
		}
	}

	/// <summary>
	/// Any power-up type without a case returns null, so callers must handle a missing sprite.
	/// </summary>
	public Sprite PowerUpIconForType(Baklava.PowerUpType type)
	{
		Sprite sprite = null;

		switch(type)
		{
			case Baklava.PowerUpType.Glove:
			{
				sprite = gloveIcon;
			}
				break;

			case Baklava.PowerUpType.Knife:
			{
				sprite = knifeIcon;
			}
				break;

			case Baklava.PowerUpType.Spatula:
			{
				sprite = spatulaIcon;
			}
				break;

			case Baklava.PowerUpType.Mixer:
			{
				sprite = mixerIcon;
			}
				break;

			case Baklava.PowerUpType.Sponge:
			{
				sprite = spongeIcon;
			}
				break;
		}

		return sprite;
	}
}
