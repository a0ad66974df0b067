/*
 * Maps between server short codes and the game's power-up and message enums, and builds message
 * data strings. Unrecognised codes become None or Unknown. Enum values without a code become null,
 * so a round trip holds only for the listed cases.
 */
using Baklava;

namespace BaklavaData
{
	public class DataFunctions
	{
		public static PowerUpType PowerUpTypeForShortCode(string shortCode)
		{
			switch(shortCode)
			{
				case "PUGlove":
					return PowerUpType.Glove;
				case "PUKnife":
					return PowerUpType.Knife;
				case "PUMixer":
					return PowerUpType.Mixer;
				case "PUSpatula":
					return PowerUpType.Spatula;
				case "PUSponge":
					return PowerUpType.Sponge;
				default:
					return PowerUpType.None;
			}
		}

		public static string ShortCodeForPowerUpType(PowerUpType puType)
		{
			switch(puType)
			{
				case PowerUpType.Glove:
					return "PUGlove";
				case PowerUpType.Knife:
					return "PUKnife";
				case PowerUpType.Mixer:
					return "PUMixer";
				case PowerUpType.Spatula:
					return "PUSpatula";
				case PowerUpType.Sponge:
					return "PUSponge";
				default:
					return null;
			}
		}

		/// <summary>
		/// The wire string "LifeRequest" maps to LifeRequested, so the code and the enum name
		/// differ for this case.
		/// </summary>
		public static BaklavaMessageType MessageTypeFromString(string messageString)
		{
			switch(messageString)
			{
				case "LifeSent":
					return BaklavaMessageType.LifeSent;
				case "LifeRequest":
					return BaklavaMessageType.LifeRequested;
				case "RoadBlockPassSent":
					return BaklavaMessageType.RoadBlockPassSent;
				case "RoadBlockPassRequested":
					return BaklavaMessageType.RoadBlockPassRequested;
				case "AppInvite":
					return BaklavaMessageType.AppInvite;
				default:
					return BaklavaMessageType.Unknown;
			}
		}

		public static string MessageStringFromMessageType(BaklavaMessageType messageType)
		{
			switch(messageType)
			{
				case BaklavaMessageType.LifeRequested:
					return "LifeRequest";
				case BaklavaMessageType.LifeSent:
					return "LifeSent";
				case BaklavaMessageType.RoadBlockPassSent:
					return "RoadBlockPassSent";
				case BaklavaMessageType.RoadBlockPassRequested:
					return "RoadBlockPassRequested";
				case BaklavaMessageType.AppInvite:
					return "AppInvite";
				default:
					return null;
			}
		}

		/// <summary>
		/// Appends a dash and the number when one is given: LifeSent with 3 gives "LifeSent-3", and
		/// with null gives "LifeSent". An unmapped type with 3 gives "-3", since the null string
		/// concatenates as empty.
		/// </summary>
		public static string MessageDataString(BaklavaMessageType messageType, int? additionalParameter)
		{
			string messageData = MessageStringFromMessageType(messageType);
			if(additionalParameter.HasValue)
			{
				messageData = messageData + "-" + additionalParameter.ToString();
			}
			return messageData;
		}
	}
}
