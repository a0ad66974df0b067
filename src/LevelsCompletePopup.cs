/*
 * Small popup that shows the "TITLE/LEVELS_COMING" title with Facebook shown and stars hidden; its
 * OK button takes the default close path.
 */
using UnityEngine;
using Baklava;


public class LevelsCompletePopup : SmallBaklavaPopup
{
    protected override void ConfigureCommon()
    {
        common.SetTitleTerm("TITLE/LEVELS_COMING");
        common.DisplayFacebook(true);
        common.DisplayTitle(true);
        common.DisplayStars(false);
    }

    private void OKButtonPressed()
    {
        DefaultCloseButtonPressed();
    }
}
