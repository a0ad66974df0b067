/// <summary>
/// The server's receipt "verificationError" codes; the server defines the values.
/// </summary>
public enum eVerificationErr
{
	InvalidReceipt = 1,
	InvalidIdForReceipt = 2,
	InvalidPlatform = 3
}
