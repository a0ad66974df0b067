/*
 * Scales a TextMeshPro label down uniformly so its text fits a configurable bounding box, never
 * enlarging it, and swaps its font asset from UIController by font type; it also runs in the
 * editor and draws the box as a gizmo.
 */
using UnityEngine;

[RequireComponent(typeof(TMPro.TextMeshPro))]
[ExecuteInEditMode]
public class BaklavaLabel : MonoBehaviour {

	private TMPro.TextMeshPro textMesh;
	private BaklavaFontType fontType;
	public Vector3 boundingBox = new Vector3(200, 50, 100);




	private void Awake() {
		textMesh = GetComponent<TMPro.TextMeshPro>();
		UpdateLabel();
	}

	public void SetFontType(BaklavaFontType aFontType) {
		if (fontType != aFontType) {
			fontType = aFontType;

			UIController uiController = UIController.shared;

			switch (fontType) {
				case BaklavaFontType.WhiteFontBlackOutline: textMesh.font = uiController.whiteFontBlackOutlineMaterial; break;
				case BaklavaFontType.WhiteFontGreenOutline: textMesh.font = uiController.whiteFontGreenOutlineMaterial; break;
				case BaklavaFontType.DarkFont: textMesh.font = uiController.darkFontMaterial; break;
			}
		}
	}

	public void UpdateLabel() {
		// Stays a no-op until Awake has cached the TextMeshPro.
		if (textMesh != null) {


            Vector3 currBbox = textMesh.bounds.size;

            // uniform scale to fit label to boundingbox
            // http://stackoverflow.com/a/10563321
            float ratioX = currBbox.x / boundingBox.x;
            float ratioY = currBbox.y / boundingBox.y;

            // Example: text 240 by 40 in a 160 by 60 box gives ratios 1.5 and 0.67; the larger,
            // 1.5, yields scale 0.67 on x and y.
            float maxRatio = Mathf.Max(ratioX, ratioY);


            if (maxRatio > 1f)
            {
                float scaleFactor = 1 / maxRatio;
                transform.localScale = new Vector3(scaleFactor, scaleFactor, 1);
            }
            else
            {
                transform.localScale = Vector3.one;
            }

		}
	}

    public float LocalWidth()
    {
        // Mesh width times the scale UpdateLabel chose.
        return transform.localScale.x * textMesh.bounds.size.x;
    }


	private void OnDrawGizmos() {
		Gizmos.color = Color.green;
		Gizmos.DrawWireCube(gameObject.transform.position, boundingBox);
	}
}
