/*
 * Collects a birth month and year through immediate-mode text fields drawn over two world-space
 * background objects. Each label turns red or white depending on whether its entry is valid. A
 * valid register press sends the birth date, and a response without errors then starts the
 * purchase of the product passed to LoadData. Fields are drawn only after the popup has entered
 * the screen and are hidden while a registration request is pending; a failed request brings them
 * back only if the popup is still on top.
 */
using System;
using GameSparks.Core;
using I2.Loc;
using TMPro;
using UnityEngine;

public class AgeEntryPopup : SmallBaklavaPopup
{
	/// <summary>
	/// Set once the shared GUI skin has been styled, so the styling is not redone on every OnGUI
	/// call.
	/// </summary>
	private bool didInitGUI;
	private bool inputEnabled;
	/// <summary>
	/// True from the register press until the failure callback clears it; while it is set, OnGUI
	/// draws no fields, so the entries cannot change mid-request.
	/// </summary>
	private bool isTryingToRegister;
	private string yearString = String.Empty;
	private string monthString = String.Empty;
	/// <summary>
	/// Last seen digit strings; OnGUI revalidates only when an entry differs from these.
	/// </summary>
	private string prevYearString = String.Empty;
	private string prevMonthString = String.Empty;
	private string productId;

	public GameObject monthFieldBg;
	public GameObject yearFieldBg;
	public TextMeshPro under16LimitLabel;
	public TextMeshPro under20LimitLabel;
	public TextMeshPro monthLabel;
	public TextMeshPro yearLabel;

	protected override void InitSubclass()
	{
		// Both labels start red because both entries start empty and are therefore invalid.
		monthLabel.faceColor = Color.red;
		yearLabel.faceColor = Color.red;
	}

	public void LoadData(long under16Limit, long under20Limit, string inAppId)
	{
		string perMonthTerm = LocalizationManager.GetTermTranslation("JP/YENS_PER_MONTH");
		// The same translated template fills both limit labels, with "{x}" replaced by each limit;
		// a limit of 5000 puts 5000 where {x} was.
		under16LimitLabel.text = perMonthTerm.Replace("{x}", under16Limit.ToString());
		under20LimitLabel.text = perMonthTerm.Replace("{x}", under20Limit.ToString());
		productId = inAppId;
	}

	private void OnGUI()
	{
		if (!inputEnabled || isTryingToRegister) return;

		if (!didInitGUI)
		{
			// GUI.skin is edited in place, so this styling carries over to any other default-skin
			// text field drawn after it.
			GUI.skin.textField.normal.background = null;
			GUI.skin.textField.active.background = null;
			GUI.skin.textField.hover.background = null;
			GUI.skin.textField.focused.background = null;
			GUI.skin.textField.alignment = TextAnchor.MiddleCenter;
			GUI.skin.textField.normal.textColor = Color.black;
			GUI.skin.textField.active.textColor = Color.black;
			GUI.skin.textField.hover.textColor = Color.black;
			GUI.skin.textField.focused.textColor = Color.black;
			GUI.skin.settings.cursorColor = Color.black;
			// Font size follows screen width: a 1000-pixel-wide screen gives 40.
			GUI.skin.textField.fontSize = (int)(Screen.width * 0.04f);
			didInitGUI = true;
		}

		Camera camera = UIController.shared.UICamera();

		Vector3 monthFieldPos = camera.WorldToScreenPoint(monthFieldBg.transform.position);
		// WorldToScreenPoint measures y from the bottom of the screen, while GUI rectangles
		// measure from the top, so y is flipped.
		monthFieldPos.y = Screen.height - monthFieldPos.y;

		Vector3 yearFieldPos = camera.WorldToScreenPoint(yearFieldBg.transform.position);
		yearFieldPos.y = Screen.height - yearFieldPos.y;

		// Each field is a 100 by 60 rectangle centred on its background object; the last argument
		// caps input at 4 year digits and 2 month digits.
		yearString = GUI.TextField(new Rect(yearFieldPos.x - 50f, yearFieldPos.y - 30f, 100f, 60f), yearString, 4);
		monthString = GUI.TextField(new Rect(monthFieldPos.x - 50f, monthFieldPos.y - 30f, 100f, 60f), monthString, 2);

		// Non-digits are stripped right after the field returns, so a typed letter vanishes in the
		// same frame: "19a8" becomes "198".
		yearString = System.Text.RegularExpressions.Regex.Replace(yearString, "[^0-9]", String.Empty);
		monthString = System.Text.RegularExpressions.Regex.Replace(monthString, "[^0-9]", String.Empty);

		if (prevYearString != yearString || prevMonthString != monthString)
		{
			int year;
			bool didParse = int.TryParse(yearString, out year);
			// Years 1900 to 2012 inclusive are accepted; an empty string fails TryParse and counts
			// as invalid.
			if (!didParse || year < 1900 || year > 2012)
			{
				yearLabel.faceColor = Color.red;
			}
			else
			{
				yearLabel.faceColor = Color.white;
			}

			int month;
			didParse = int.TryParse(monthString, out month);
			if (!didParse || month < 1 || month > 12)
			{
				monthLabel.faceColor = Color.red;
			}
			else
			{
				monthLabel.faceColor = Color.white;
			}

			prevMonthString = monthString;
			prevYearString = yearString;
		}
	}

	/// <summary>
	/// Repeats OnGUI's checks so both labels match the current entries; the request is sent only
	/// when both checks pass.
	/// </summary>
	private void RegisterButtonPressed()
	{
		bool isValid = true;

		int year;
		bool didParse = int.TryParse(yearString, out year);
		if (!didParse || year < 1900 || year > 2012)
		{
			yearLabel.faceColor = Color.red;
			isValid = false;
		}
		else
		{
			yearLabel.faceColor = Color.white;
		}

		int month;
		didParse = int.TryParse(monthString, out month);
		if (!didParse || month < 1 || month > 12)
		{
			monthLabel.faceColor = Color.red;
			isValid = false;
		}
		else
		{
			monthLabel.faceColor = Color.white;
		}

		if (isValid)
		{
			// Set before the call so OnGUI stops drawing the fields while the birth date is being
			// saved.
			isTryingToRegister = true;
			UserData.current.SetBirthDate(month, year, RegisterSuccess, RegisterFail);
		}
	}

	/// <summary>
	/// A response with errors skips the purchase but still dismisses the popup.
	/// </summary>
	private void RegisterSuccess(GSTypedResponse response)
	{
		if (!response.HasErrors)
		{
			UserData.current.MakeIAP(productId);
		}

		controller.DismissBaklavaPopup(this);
	}

	private void RegisterFail(GSTypedResponse response)
	{
		// If the popup is no longer on top, the pending flag stays set and no warning is shown.
		if (popupState == PopupState.OnScreenOnTop)
		{
			isTryingToRegister = false;
			UIController.shared.ShowWarningPopup(null, "_", "_");
		}
	}

	protected override void ConfigureCommon()
	{
		common.DisplayTitle(false);
	}

	protected override void OnWillEnterScreen()
	{
		base.OnWillEnterScreen();
	}

	protected override void OnDidEnterScreen()
	{
		base.OnDidEnterScreen();
		// Fields appear only once the entry transition has finished, not while the popup is still
		// moving in.
		EnableInput();
	}

	protected override void OnWillExitScreen()
	{
		base.OnWillExitScreen();
	}

	protected override void OnDidExitScreenTemporary()
	{
		base.OnDidExitScreenTemporary();
	}

	protected override void OnDidExitScreenPermanent()
	{
		base.OnDidExitScreenPermanent();
	}

	private void EnableInput()
	{
		inputEnabled = true;
	}

	private void DisableInput()
	{
		inputEnabled = false;
	}
}
