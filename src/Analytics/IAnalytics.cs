/*
 * Declares the calls every analytics provider must offer: starting a session with one key for iOS
 * and one for Android, recording the app version, logging plain or timed events with optional
 * string parameters, reporting errors, and setting user details.
 */
using System.Collections.Generic;

namespace Analytics
{
    //common interface of the analytics providers
    public interface IAnalytics
    {
        void StartSession(string apiKeyIOS, string apiKeyAndroid);
        void LogAppVersion(string version);

        void LogEvent(string eventName);
        void LogEvent(string eventName, Dictionary<string, string> parameters);

        void BeginLogEvent(string eventName);
        void BeginLogEvent(string eventName, Dictionary<string, string> parameters);

        void EndLogEvent(string eventName);
        void EndLogEvent(string eventName, Dictionary<string, string> parameters);

        void LogError(string errorID, string message, object target);

        void LogUserID(string userID);
        void LogUserAge(int age);
        void LogUserGender(UserGender gender);
    }

    /// <summary>
    /// None is the first member, so it is also the default value of an unset UserGender field.
    /// </summary>
    public enum UserGender
    {
        None,
        Male,
        Female,
    }
}
