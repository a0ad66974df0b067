/*
 * Shows a warning with a title and a two-line description set through SetTexts, dismissed by the
 * OK button. The optional lock flag hides the close button so only OK remains.
 */
using UnityEngine;

using TMPro;

using Baklava;
using Baklava.Localization;

public class WarningPopup : SmallBaklavaPopup {
  public TextMeshPro titleLabel;
  public TextMeshPro descriptionLabel;

  public SpriteRenderer warningSprite;

  bool lockScreen;

  void OKButtonPressed() {
    controller.DismissBaklavaPopup(this);
  }

  protected override void ConfigureCommon() {
    Debug.Log(common);
    common.DisplayTitle(false);
    common.DisplayCloseButton(true);
  }

  public void SetTexts(string title, string firstLine, string secondLine, bool shouldLockScreen = false) {
    if (title != null) titleLabel.text = title;
    // Null arguments leave the existing label text, unless the other line is given; the first line
    // is highlighted yellow above the second.
    if (firstLine != null || secondLine != null) {
      descriptionLabel.text = Functions.MakeYellow(firstLine) + "\n" + secondLine;
    }

    lockScreen = shouldLockScreen;
    // Hides the close button that ConfigureCommon turns on.
    if (lockScreen) {
      common.DisplayCloseButton(false);
    }
  }
}
