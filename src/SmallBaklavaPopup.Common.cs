/*
 * Gives small popups their shared common section: the controller's small common prefab is
 * instantiated under the popup background and reset to unit scale at its origin, and its
 * PopupCommon is initialised with this popup.
 */
using UnityEngine;
using Baklava;

public partial class SmallBaklavaPopup : BaklavaPopup
{
    protected override void ProvideCommon()
    {
        GameObject commonObject = (GameObject)GameObject.Instantiate(controller.smallPopupCommonPrefab);
        commonObject.transform.parent = popupBackground.transform;
        commonObject.transform.localScale = Vector3.one;
        commonObject.transform.localPosition = Vector3.zero;

        common = commonObject.GetComponent<PopupCommon>();
        common.Init(this);
    }
}
