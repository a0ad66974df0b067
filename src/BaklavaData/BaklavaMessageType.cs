namespace BaklavaData
{
    //the kinds of messages sent between players
    public enum BaklavaMessageType
    {
        /// <summary>
        /// Unknown is 0, so an unset message type reads as Unknown.
        /// </summary>
        Unknown,
        LifeSent,
        LifeRequested,
        RoadBlockPassSent,
        RoadBlockPassRequested,
        AppInvite,
    }
}
