/*
 * Fills a sibling TextMeshPro with the translation of stringKey, or with an override string, and
 * shrinks it to a maximum width. Start derives maxWidth from widthClass, localizes once, and
 * subscribes to the localization manager's event so the text refreshes when the language changes;
 * OnDestroy unsubscribes. UpdateStringKey and UpdateWithStringOverride change the text source and
 * relocalize at once.
 */
using System;

using UnityEngine;

using I2.Loc;

using TMPro;

using Baklava;

[DisallowMultipleComponent]
public class BLocalizeTMPro : MonoBehaviour
{

  // Translation of Text component
  public string stringKey = string.Empty;

  // Max size of the localized text (0 == no max)
  public float maxWidth = 0f;

  // Scale of text after it has been rescaled down
  public float defaultScale = -1f;

  public bool makeYellow;

  // Whether or not to set the string to upper case
  public Capitalization capitalization;
  public enum Capitalization
  {
    Default,
    UpperCase,
  }

  public WidthClass widthClass;
  public enum WidthClass
  {
    Custom,
    FacebookButtonUICamera,
    BigOrangeButtonUICamera,
    SettingsButtonSubtitle,
    GreenButtonUICamera,
    LongGreenButtonWithIconUICamera,
    SmallPopupTitleUICamera,
    LongButtonUICamera,
    BigGreenButtonUICamera,
  }

  private string overrideString = null;

  void Start()
  {
    UpdateMaxWidthFromWidthClass();
    Localize();

    LocalizationManager.OnLocalizeEvent += OnLocalize;
  }

  /// <summary>
  /// Custom, and any class not listed, leaves maxWidth as set in the inspector; each other class
  /// overwrites it with a fixed width.
  /// </summary>
  public void UpdateMaxWidthFromWidthClass()
  {
    if (widthClass == WidthClass.FacebookButtonUICamera)
    {
      maxWidth = 160f;
    }
    else if (widthClass == WidthClass.BigOrangeButtonUICamera)
    {
      maxWidth = 150f;
    }
    else if (widthClass == WidthClass.SettingsButtonSubtitle)
    {
      maxWidth = 265f;
    }
    else if (widthClass == WidthClass.GreenButtonUICamera)
    {
      maxWidth = 124f;
    }
    else if (widthClass == WidthClass.LongGreenButtonWithIconUICamera)
    {
      maxWidth = 190f;
    }
    else if (widthClass == WidthClass.SmallPopupTitleUICamera)
    {
      maxWidth = 340f;
    }
    else if (widthClass == WidthClass.LongButtonUICamera)
    {
      maxWidth = 210f;
    }
    else if (widthClass == WidthClass.BigGreenButtonUICamera)
    {
      maxWidth = 130f;
    }
  }

  public void UpdateStringKey(string newStringKey)
  {
    // Clears any override, since an override set earlier would otherwise keep hiding the new key.
    overrideString = null;
    stringKey = newStringKey;
    OnLocalize();
  }

  public void UpdateWithStringOverride(string anOverrideString)
  {
    overrideString = anOverrideString;
    OnLocalize();
  }

  void OnLocalize()
  {
    Localize();
  }

  void Localize()
  {
    TextMeshPro textMeshPro = this.GetComponent<TextMeshPro>();
    if (textMeshPro == null)
    {
      Debug.LogWarning(gameObject.name);
      return;
    }
    // An override wins over the key and skips translation, upper-casing and yellowing.
    if (overrideString != null)
    {
      textMeshPro.text = overrideString;
    }
    else if (!string.IsNullOrEmpty(stringKey))
    {
      string localizedString = LocalizationManager.GetTermTranslation(stringKey, false);
      // Upper-casing happens before the empty check, so a missing translation falls back to the
      // raw key in its original case.
      if (capitalization == Capitalization.UpperCase && localizedString != null)
      {
        localizedString = localizedString.ToUpper();
      }
      if (string.IsNullOrEmpty(localizedString))
      {
        localizedString = stringKey;
      }
      if (makeYellow)
      {
        localizedString = Functions.MakeYellow(localizedString);
      }
      textMeshPro.text = localizedString;
    }

    // Width fitting runs even when the text was not changed here, for example with no override and
    // an empty key.
    if (maxWidth != 0f)
    {
      float customDefaultScale = defaultScale;
      // A defaultScale of zero or below, such as the initial -1, means a scale of 1.
      if (customDefaultScale <= 0f)
      {
        customDefaultScale = 1f;
      }
      Functions.FitTextToWidth(textMeshPro, maxWidth, customDefaultScale);
    }
  }

  public void UpdateTextAndWidth()
  {
    UpdateMaxWidthFromWidthClass();
    Localize();
  }

  void OnDestroy()
  {
    LocalizationManager.OnLocalizeEvent -= OnLocalize;
  }

}
