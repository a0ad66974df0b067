/*
 * Lays out a sprite button. A button type picks its background sprite, label size and label
 * offset, and an optional currency icon sits to the right of the label. Awake saves the label's
 * inspector bounding box for the long types, then forces SetIconType. SetIconType creates or
 * destroys the icon child and always ends by forcing SetButtonType, so every icon change reruns
 * the layout. When an icon exists, SetButtonType shrinks the label box by the icon's width before
 * the label fits its text, then shifts the label left by half the icon width plus padding.
 */
using UnityEngine;

public class BaklavaButton : Button {

	public BaklavaLabel label;
    public SpriteRenderer rightIcon;

    [SerializeField] private BaklavaButtonType buttonType;
	[SerializeField] private BaklavaButtonIconType iconType;

	/// <summary>
	/// Gap between label and icon, counted in the left shift applied when an icon is present.
	/// </summary>
	private float iconPadding = 2f;
	/// <summary>
	/// Label offset for the current type; each case of SetButtonType overwrites it, and extraOffset
	/// is added on top.
	/// </summary>
	private Vector3 defaultOffset = new Vector3(0f, 0f, -1f);
	private Vector3 longBoundingBox;
    public Vector3 extraOffset = Vector3.zero;


	public BaklavaButton() {
	}

	public BaklavaButtonType ButtonType() {
		return buttonType;
	}

	public BaklavaButtonIconType IconType() {
		return iconType;
	}

	public void Awake() {
		// Must run before SetIconType, because SetButtonType overwrites label.boundingBox for most
		// types and the long types restore this saved value.
		longBoundingBox = label.boundingBox;
		SetIconType(iconType, true);
	}

	public void SetIconType(BaklavaButtonIconType anIconType, bool forceUpdate = false) {
		// Without forceUpdate, repeating the current type does nothing; Awake forces it so the
		// serialized type is applied once.
		if (forceUpdate || iconType != anIconType) {
			iconType = anIconType;
			if (iconType == BaklavaButtonIconType.None) {

				if (rightIcon != null) {
					Destroy(rightIcon.gameObject);
                    rightIcon = null;
				}
			} else {
				UIController uiSpriteController = UIController.shared;
                if (rightIcon == null)
                {
                    GameObject iconGob = new GameObject();
                    iconGob.transform.parent = transform;
                    iconGob.transform.localPosition = new Vector3(0f, 0f, -1f);
                    rightIcon = iconGob.AddComponent<SpriteRenderer>();

                    // Copies the button's sorting layer and order so the icon draws in the same
                    // layer.
                    rightIcon.sortingLayerID = renderer.sortingLayerID;
                    rightIcon.sortingOrder = renderer.sortingOrder;
                }
				// Any other non-None value keeps whatever sprite the icon already had.
				switch (iconType) {
                    case BaklavaButtonIconType.HardCurrency: rightIcon.sprite = uiSpriteController.hardCoinIconSprite; break;
                    case BaklavaButtonIconType.SoftCurrency: rightIcon.sprite = uiSpriteController.softCoinIconSprite; break;
				}
			}

			// Forced so the layout accounts for the icon's arrival or removal even when the button
			// type is unchanged.
			SetButtonType(buttonType, true);
		}
	}

	public void SetButtonType(BaklavaButtonType aButtonType, bool forceUpdate = false) {
		if (forceUpdate || buttonType != aButtonType) {
			buttonType = aButtonType;

			SpriteRenderer sprRend = gameObject.GetComponent<SpriteRenderer>();
			UIController uiSpriteController = UIController.shared;
			TMPro.TextMeshPro textMesh = label.GetComponent<TMPro.TextMeshPro>();

			switch (buttonType) {
				case BaklavaButtonType.BigGreen:
					sprRend.sprite = uiSpriteController.bigGreenButton;
					defaultOffset = new Vector3(2f, 4f, -1f);
					textMesh.fontSize = 48f;
					label.boundingBox = new Vector3(160f, 60f, 100f);
					break;
				case BaklavaButtonType.BigShortGreen:
					sprRend.sprite = uiSpriteController.bigShortGreenButton;
					defaultOffset = new Vector3(2f, 6f, -1f);
					textMesh.fontSize = 48f;
					label.boundingBox = new Vector3(100f, 50f, 100f);
					break;
				case BaklavaButtonType.RegularGreen:
					sprRend.sprite = uiSpriteController.regularGreenButton;
					defaultOffset = new Vector3(2f, 7f, -1f);
					textMesh.fontSize = 48f;
					label.boundingBox = new Vector3(120f, 60f, 100f);
					break;
				case BaklavaButtonType.LongGreen:
					sprRend.sprite = uiSpriteController.longGreenButton;
					// Long types keep the label's font size and the bounding box it had at Awake.
					defaultOffset = new Vector3(2f, 4f, -1f);
					label.boundingBox = longBoundingBox;
					break;
				case BaklavaButtonType.LongBlue:
					sprRend.sprite = uiSpriteController.longBlueButton;
					defaultOffset = new Vector3(2f, 4f, -1f);
					label.boundingBox = longBoundingBox;
					break;
				case BaklavaButtonType.RegularRed:
					sprRend.sprite = uiSpriteController.regularRedButton;
					defaultOffset = new Vector3(2f, 10f, -1f);
					textMesh.fontSize = 48f;
					label.boundingBox = new Vector3(120f, 60f, 100f);
					break;
			}

            // Example: BigGreen with a 20-unit-wide icon leaves the label 140 of its 160 units.
            if (rightIcon != null)
            {
                Vector3 bbox = label.boundingBox;
                bbox.x -= rightIcon.bounds.size.x;
                label.boundingBox = bbox;
            }

			// The collider follows the newly assigned sprite's size so touches match what is
			// drawn.
			GetComponent<BoxCollider2D>().size = sprRend.bounds.size;


			Vector3 tempOffset = defaultOffset + extraOffset;

			// The label scales its text to the box set above; the icon layout below reads the
			// resulting scaled width.
			label.UpdateLabel();

            if (rightIcon != null)
            {
                float labelWidth = label.LocalWidth();
                float iconWidth = rightIcon.bounds.size.x;

                float totalWidth = labelWidth + iconWidth + iconPadding;

                // Example: defaultOffset x of 2, extraOffset zero and icon width 20 give 2 - (2 +
                // 20) / 2 = -9.
                tempOffset.x -= (iconPadding + iconWidth) / 2f;
                
                Vector3 pos = rightIcon.transform.localPosition;
                // Icon x is half the scaled label width, measured from the button's origin; its y
                // matches the label's.
                pos.x = (labelWidth / 2f);
                pos.y = tempOffset.y;
                rightIcon.transform.localPosition = pos;
            }
            label.transform.localPosition = tempOffset;
		}
	}
}
