/*
 * Shows the help screen without the dashboard. It displays version and user ID labels and offers
 * buttons that open help, terms, privacy and support pages. The user ID label is refreshed on
 * every authentication change until the popup is destroyed. The inquiry button builds a support
 * page address from the bridge ID and an MD5 digest, then opens it through
 * Baklava.Functions.OpenLink.
 */
using UnityEngine;
using TMPro;
using System;
using System.Text;
using System.Security.Cryptography;

public class HelpPopup : SmallBaklavaPopup {
	public TextMeshPro userIdLabel;
	public TextMeshPro versionLabel;
	public TextMeshPro bridgeNameLabel;
	
	void Awake() {
		base.Awake();
		_wantsDashboard = false;
	}
	
	void Start() {
		userIdLabel.gameObject.SetActive(false);
		versionLabel.text = UIController.VersionDisplayString();
		SetIDLabel();
		AuthenticationManager.OnGSAuthChange += OnGSAuthChange;
	}
	
	void SetIDLabel() {
		// The label text changes only when an ID is available. OnGSAuthChange reruns this after
		// the login state changes.
		if (!String.IsNullOrEmpty(UserData.current.GetUserID())) {
			userIdLabel.text = UserData.current.GetUserID();
			userIdLabel.gameObject.SetActive(true);
		}
		
		userIdLabel.gameObject.SetActive(true);
	}
	
	void OnGSAuthChange(bool status) {
		SetIDLabel();
	}
	
	protected override void UnsubscribeSubclass() {
		AuthenticationManager.OnGSAuthChange -= OnGSAuthChange;
		base.UnsubscribeSubclass();
	}
	
	void FAQButtonPressed() {
		Baklava.Functions.OpenLink("http://studio.example/games/stf/faq.html");
	}
	
	/// <summary>
	/// Returns the lowercase hex MD5 of the UTF-8 bytes, two digits per byte; for example, byte
	/// 0x0A becomes "0a". The 16-byte digest therefore always gives 32 characters, and the final
	/// PadLeft adds nothing.
	/// </summary>
	string Md5Sum(string strToEncrypt) {
		System.Text.UTF8Encoding ue = new System.Text.UTF8Encoding();
		byte[] bytes = ue.GetBytes(strToEncrypt);

		System.Security.Cryptography.MD5CryptoServiceProvider md5 = new System.Security.Cryptography.MD5CryptoServiceProvider();
		byte[] hashBytes = md5.ComputeHash(bytes);

		string hashString = "";
		for (int i = 0; i < hashBytes.Length; i++)
		{
		    hashString += System.Convert.ToString(hashBytes[i], 16).PadLeft(2, '0');
		}

		return hashString.PadLeft(32, '0');
	}
	
	void InquiryButtonPressed() {
		string url = "https://support.publisher.example/main.php?la=0&id=11681&tagname=<tagname>&k=<xh>";
		
		string tagname = UserData.current.GetBridgeID();
		// A missing bridge ID is sent as "Unknown", and the same value feeds the digest, so the
		// two placeholders stay consistent.
		if (String.IsNullOrEmpty(tagname)) {
			tagname = "Unknown";
		}
		
		// substitute xh string
		url = url.Replace("<tagname>", tagname);
		
		// The k value is the MD5 of fixed text, the number 95, the CheckVersion value and the tag
		// name, concatenated as strings.
		url = url.Replace("<xh>", Md5Sum("?KEY".Substring(1,3) + 95 + VersionSettings.CheckVersion() + tagname));
		
		Baklava.Functions.OpenLink(url);
	}
	
	string SupportEmailSubject() {
		// Subject format: Inquiry [userID][version].
		return "Inquiry" + " " + 
		"[" + UserData.current.GetUserID() + "]" +
		"[" + UIController.VersionDisplayString() + "]";
	}
	
	string SupportEmailBody() {
		string ret = "\n\n\n\nPlease describe your issue above this line" +
		"\n\nSecret id, please keep confidential: " + UserData.current.GetBridgeID();
		
		return ret;
	}
	
	void EmailButtonPressed() {
		Debug.LogError("Email button disabled in Japanese version.");
	}
	
	void TOSButtonPressed() {
		Baklava.Functions.OpenLink("http://www.studio.example/games/stf/terms_jp");
	}
	
	void PrivacyPolicyButtonPressed() {
		Baklava.Functions.OpenLink("http://www.publisher.example/privacy/");
	}
	
	override protected void ConfigureCommon() {
		common.DisplayTitle(false);
		common.DisplayStars(false);
		common.DisplayFacebook(false);
		common.DisplayCloseButton(true);
	}
}
