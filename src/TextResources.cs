/*
 * Maps game values (star counts, power-up types, level data and boss types) to fixed strings,
 * mostly slash-separated localization terms such as "POWERUP/GLOVES", though a few branches return
 * literal display text instead. Every method is static and reads only its argument.
 * FreePowerupsTerm builds its term by adding a prefix to the suffix from the private helper.
 * Inputs that no branch matches fall back to null or a placeholder literal, depending on the
 * method.
 */
using UnityEngine;
using System.Collections.Generic;

public class TextResources {
	
	
	/// <summary>
	/// The two button terms are public, static and not readonly, so other code can reassign them.
	/// </summary>
	public static string facebookConnectButtonTerm = "SETTINGS/CONNECT";
	public static string facebookLogoutButtonTerm = "SETTINGS/LOGOUT";
	
	/// <summary>
	/// Star counts 0 to 3 map to literal display words, not terms. Any other count, such as 4 or
	/// -1, returns null.
	/// </summary>
	public static string LevelSuccessStringForNumStars(int numStars) {
		if (numStars == 0) {
			return ("Passable");
		}
		else if (numStars == 1) {
			return ("Bravooo!");
		}
		else if (numStars == 2) {
			return ("Supremo!");
		}
		else if (numStars == 3) {
			return ("Fantastico!");
		}
		return (null);
	}
	
	/// <summary>
	/// Returns only the plural suffix. For example, Knife gives "KNIVES", which FreePowerupsTerm
	/// turns into "POWERUP/FREE_KNIVES". Enum values not listed here return null.
	/// </summary>
	private static string PluralTermSuffixForPowerUpType(Baklava.PowerUpType puType) {
		string result = null;
		
		switch (puType) {
			case (Baklava.PowerUpType.Glove): 
			{
				result = "GLOVES";
			}
			break;
			case (Baklava.PowerUpType.Knife): 
			{
				result = "KNIVES";
			}
			break;
			case (Baklava.PowerUpType.Mixer): 
			{
				result = "MIXERS";
			}
			break;
			case (Baklava.PowerUpType.Spatula): 
			{
				result = "SPATULAS";
			}
			break;
			case (Baklava.PowerUpType.Sponge): 
			{
				result = "SPONGES";
			}
			break;
			// None still yields a suffix, so the composed term becomes "POWERUP/FREE_INVALID".
			case (Baklava.PowerUpType.None): 
			{
				result = "INVALID";
			}
			break;
		}
		return (result);
	}
	
	public static string PluralPowerUpNameTerm(Baklava.PowerUpType puType) {
		string result = null;
		
		switch (puType) {
			case (Baklava.PowerUpType.Glove): 
			{
				result = "POWERUP/GLOVES";
			}
			break;
			case (Baklava.PowerUpType.Knife): 
			{
				result = "POWERUP/KNIVES";
			}
			break;
			case (Baklava.PowerUpType.Mixer): 
			{
				result = "POWERUP/MIXERS";
			}
			break;
			case (Baklava.PowerUpType.Spatula): 
			{
				result = "POWERUP/SPATULAS";
			}
			break;
			case (Baklava.PowerUpType.Sponge): 
			{
				result = "POWERUP/SPONGES";
			}
			break;
			case (Baklava.PowerUpType.None): 
			{
				// For None this returns a readable message rather than a term key.
				result = "Invalid power-up type!";
			}
			break;
		}
		return (result);
	}
	
	public static string FreePowerupsTerm(Baklava.PowerUpType puType) {
		// String concatenation treats a null suffix as empty, so an unlisted type gives
		// "POWERUP/FREE_".
		return ("POWERUP/FREE_" + PluralTermSuffixForPowerUpType(puType));
	}
	
	public static string PowerUpPurchaseDescriptionTerm(Baklava.PowerUpType puType) {
		
		string result = null;
		
		switch (puType) {
			case (Baklava.PowerUpType.Glove): 
			{
				result = "POWERUP/GLOVE_DESC";
			}
			break;
			case (Baklava.PowerUpType.Knife): 
			{
				result = "POWERUP/KNIFE_DESC";
			}
			break;
			case (Baklava.PowerUpType.Mixer): 
			{
				result = "POWERUP/MIXER_DESC";
			}
			break;
			case (Baklava.PowerUpType.Spatula): 
			{
				result = "POWERUP/SPATULA_DESC";
			}
			break;
			case (Baklava.PowerUpType.Sponge): 
			{
				result = "POWERUP/SPONGE_DESC";
			}
			break;
			case (Baklava.PowerUpType.None): 
			{
				result = "Invalid power-up type!";
			}
			break;
		}
		return (result);
	}
	
	public static string LevelTextTerm(LevelData levelData) {
		string result = null;
		// This placeholder is kept for level types other than Normal and TugOfWar, and for goal or
		// boss types with no matching case.
		result = "Text not entered!";
		if (levelData.levelType == LevelData.LevelType.Normal) {
			
			int numGoals = levelData.goals.Count;
			List<BaklavaGoal> goals = levelData.goals;
			// Normal levels need at least one goal, since goals[0] is read even when numGoals is
			// 0. Only the first two goals are compared: [Toasts, Toasts, Bottles] gives
			// "LEVELSTART/TOASTER", while [Toasts, Bottles] gives "LEVELSTART/MULTIPLE".
			if ((numGoals < 2) || (goals[0].goalType == goals[1].goalType)) {
				switch (goals[0].goalType){
					case (GoalType.None):
						result = "No goal type!?";
						break;	
					case (GoalType.PieceCollect):
						// Hardcoded, as this is actually whatever snacks you're collecting!
						result = "LEVELSTART/SOME_SNACKS";
						break;
					case (GoalType.ClearTiles):
						result = "LEVELSTART/TORTILLA";
						break;
					case (GoalType.CookieDrop):
						result = "LEVELSTART/COOKIES";
						break;
					case (GoalType.CupCakes):
						result = "LEVELSTART/CUPCAKE";
						break;
					case (GoalType.Toasts):
						result = "LEVELSTART/TOASTER";
						break;
					case (GoalType.Bottles):
						result = "LEVELSTART/COLAS";
						break;
					case (GoalType.ToGoCollect):
						result = "LEVELSTART/TOGO";
						break;
					case (GoalType.PizzaSliceCollect):
						result = "LEVELSTART/PIZZA_SLICE";
						break;
				}
			}
			else {
				result = "LEVELSTART/MULTIPLE";
			}
		}
		else if (levelData.levelType == LevelData.LevelType.TugOfWar) {

			// Tug-of-war levels pick the term from the boss type alone and ignore the goals list.
			switch (levelData.tugGoal.bossType) {
				
				case( BossType.Kid):
				{
					result = "LEVELSTART/KID";
				}
				break;
				
				case( BossType.Police):
				{
					result = "LEVELSTART/POLICE";
				}
				break;
				case( BossType.Queen):
				{
					result = "LEVELSTART/QUEEN";
				}
				break;
				case( BossType.Sleepy):
				{
					result = "LEVELSTART/SLEEPY";
				}
				break;
				
			}
		}
		return (result);
	}
	
	/// <summary>
	/// Covers the same four bosses as LevelTextTerm, with the BOSSSTART prefix. Any other value
	/// returns null instead of a placeholder.
	/// </summary>
	public static string BossLevelDescriptionTerm(BossType bossType) {
		
		string result = null;
		
		switch (bossType) {
			
			case( BossType.Kid):
			{
				result = "BOSSSTART/KID";
				
			}
			break;
			
			case( BossType.Police):
			{
				result = "BOSSSTART/POLICE";
				
			}
			break;
			
			case( BossType.Queen):
			{
				result = "BOSSSTART/QUEEN";
				
			}
			break;
			case( BossType.Sleepy):
			{
				result = "BOSSSTART/SLEEPY";
				
			}
			break;
			
			
		}
		
		return (result);
		
	}
}
