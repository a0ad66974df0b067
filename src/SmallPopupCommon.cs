/*
 * A PopupCommon subtype that adds nothing, giving small popups a component type of their own.
 */
using UnityEngine;

public class SmallPopupCommon : PopupCommon
{

}
