/*
 * Builds a tutorial mask. A dedicated camera renders "unmasker" sprites into a half-resolution
 * render texture, this object's material reads that texture as "_Mask", and the quad is stretched
 * over the main camera's view. Callers highlight board cells, order icons, a power-up button or
 * the OK button. Each highlight enables pooled unmasker sprites under the mask camera and places
 * them at that target's position. Pools grow when needed and surplus entries are deactivated, not
 * destroyed. UnmaskFull switches off both the mask camera and the layer.
 */
using UnityEngine;
using System.Collections.Generic;

public class MaskLayer : MonoBehaviour
{
    public Camera maskCamera;
    public Sprite squareUnmasker;
    public Sprite circleUnmasker;

    List<GameObject> squareUnmaskers = new List<GameObject>(20);
    List<GameObject> circleUnmaskers = new List<GameObject>(4);
    List<GameObject> powerUpUnmaskers = new List<GameObject>(1);
    List<GameObject> buttonUnmaskers = new List<GameObject>(1);
    GameObject topPanelUnmasker = null;
    RenderTexture createdRenderTexture;
    Material mat;

    void Awake()
    {
        // Half resolution on each axis, for example a 1024x768 screen gives a 512x384 mask, with a
        // 16-bit depth buffer.
        createdRenderTexture = new RenderTexture(Screen.width / 2, Screen.height / 2, 16);
        maskCamera.targetTexture = createdRenderTexture;

        mat = GetComponent<MeshRenderer>().material;
        mat.SetTexture("_Mask", createdRenderTexture);

        StretchToFullScreen();
    }

    void OnDestroy()
    {
        // The mask texture and the material instance were made for this layer alone.
        Destroy(createdRenderTexture);
        Destroy(mat);
    }
    
    private void StretchToFullScreen()
    {
        // Matches the main camera's orthographic view. For example, size 5 on a 1920x1080 screen
        // gives a height of 10 and a width of about 17.8.
        float height = Camera.main.orthographicSize * 2.0f;
        float width = height * (Screen.width / (float)Screen.height);
        float scaleX = 1.0f;
        float scaleY = 1.0f;
        transform.localScale = new Vector3(width / scaleX, height / scaleY, 1);
    }

    /// <summary>
    /// The first call creates one unmasker spanning the top panel. Every call then reveals that
    /// unmasker and every valid board cell, and clears any order highlights.
    /// </summary>
    public void UnmaskBoard(Board board)
    {
        if (topPanelUnmasker == null)
        {
            topPanelUnmasker = GameResources.shared.SpriteObject(squareUnmasker);
            topPanelUnmasker.transform.parent = maskCamera.transform;
            // The mask layer must match the mask camera's culling mask for the sprite to be drawn
            // into the mask.
            topPanelUnmasker.layer = Baklava.CameraLayers.TutorialMask;
            topPanelUnmasker.renderer.sortingLayerName = "TutorialLayer";
            topPanelUnmasker.name = "TopPanelUnmasker";

            TopPanel topPanel = GameController.shared.currentPanel;
            Vector3 topPanelSize = topPanel.renderer.bounds.size;
            float ratio = topPanelSize.y / topPanelSize.x;
            float camWidth = Camera.main.orthographicSize * 2.0f * Screen.width / Screen.height;
            // The target height is 80% of the camera width times the panel's height-to-width
            // ratio.
            float newHeight = camWidth * ratio * 0.8f;

            Vector3 topPanelPos = topPanel.transform.position;
            // A local z of 1 places the sprite one unit along the mask camera's view direction.
            topPanelPos.z = 1.0f;
            // For example, a panel height of 2 and a newHeight of 1.5 raise the centre by 0.25.
            // That lines up the top of a box newHeight tall with the panel's top.
            topPanelPos.y += (topPanelSize.y - newHeight) / 2.0f;

            topPanelUnmasker.transform.localPosition = topPanelPos;

            // This scale stretches the sprite's width, as measured before rescaling, to the full
            // camera width.
            float scaleFix = camWidth / topPanelUnmasker.renderer.bounds.size.x;
            float scaleY = 3.2f;
            topPanelUnmasker.transform.localScale = new Vector3(scaleFix, scaleY, 1);
        }
            
        topPanelUnmasker.SetActive(true);

        HighlightOrders(null);
        // Every valid cell of the board's skeleton gets a square unmasker.
        HighlightIndices(BoardHelper.AllValidBoardIndices(board.skeleton, board.numRows, board.numCols).ToArray(), board);
    }
    
    /// <summary>
    /// With the mask camera off, nothing renders into the texture. Hiding this object removes the
    /// overlay until it is enabled again, when OnEnable re-stretches it.
    /// </summary>
    public void UnmaskFull()
    {
        maskCamera.gameObject.SetActive(false);
        gameObject.SetActive(false);
    }

    /// <summary>
    /// Grows the pool to at least numToEnable sprites, then activates the first numToEnable and
    /// deactivates the rest. A pool of 3 asked for 5 creates 2 more; asked for 1, it keeps all 3
    /// with only index 0 active. A count of zero or less creates nothing and deactivates every
    /// entry.
    /// </summary>
    public void EnableUnmaskers(int numToEnable, List<GameObject> stash, Sprite sprite, string name)
    {
        int numPooled = stash.Count;
        int numToCreate = numToEnable - numPooled;
        
        // New sprites take the board's world x scale on both axes, so they scale with the board.
        float boardScaleX = GameController.shared.board.transform.lossyScale.x;

        for (int i = 0; i < numToCreate; i++)
        {
            GameObject unmasker = GameResources.shared.SpriteObject(sprite);
            unmasker.name = name;
            unmasker.transform.parent = maskCamera.transform;
            unmasker.transform.localScale = new Vector3(boardScaleX, boardScaleX, 1f);
            unmasker.layer = Baklava.CameraLayers.TutorialMask;
            unmasker.renderer.sortingLayerName = "TutorialLayer";

            stash.Add(unmasker);
        }

        numPooled = stash.Count;
        for (int i = 0; i < numPooled; i++)
        {
            stash[i].SetActive(i < numToEnable);
        }
    }

    public void EnableUnmaskerSquares(int numToEnable)
    {
        EnableUnmaskers(numToEnable, squareUnmaskers, squareUnmasker, "SquareUnmasker");
    }

    public void EnableUnmaskerCircles(int numToEnable)
    {
        EnableUnmaskers(numToEnable, circleUnmaskers, circleUnmasker, "CircleUnmasker");
    }

    public void EnablePowerUpUnmaskers(int numToEnable)
    {
        EnableUnmaskers(numToEnable, powerUpUnmaskers, circleUnmasker, "PowerUpUnmasker");
    }

    public void EnableButtonUnmaskers(int numToEnable)
    {
        EnableUnmaskers(numToEnable, buttonUnmaskers, circleUnmasker, "ButtonUnmasker");
    }

	public void HighlightIndices(Baklava.SquareIndex[] indices, Board board)
	{
        // Null indices count as zero, which deactivates all square unmaskers.
        int numToEnable = indices == null ? 0 : indices.Length;

        EnableUnmaskerSquares(numToEnable);

        for (int i = 0; i < numToEnable; i++)
        {
            Vector3 boardPosition = board.GlobalPositionForCell(indices[i].row, indices[i].column);
            boardPosition.z = 1.0f;
            squareUnmaskers[i].transform.localPosition = boardPosition;
        }
	}

    public void HighlightOKButton(bool highlight)
    {
        if (highlight)
        {
            EnableButtonUnmaskers(1);

            Vector3 oKButtonPosition = GameController.shared.powerUpPanel.OKButtonPosition();
            oKButtonPosition.z = 1.0f;
            buttonUnmaskers[0].transform.localPosition = oKButtonPosition;
        }
        else
        {
            EnableButtonUnmaskers(0);
        }
    }

    public void HighlightPowerUpButton(Baklava.PowerUpType puType)
    {
        if (puType == Baklava.PowerUpType.None)
        {
            EnablePowerUpUnmaskers(0);
        }
        else
        {
            EnablePowerUpUnmaskers(1);

            PowerUpPanel powerUpPanel = GameController.shared.powerUpPanel;

            Vector3 unmaskerPosition = powerUpPanel.PositionForPowerUpButton(puType);

            unmaskerPosition.z = 1.0f;
            powerUpUnmaskers[0].transform.localPosition = unmaskerPosition;
        }
    }

	/// <summary>
	/// Order numbers are 1-based, hence the minus one when asking the top panel for a position.
	/// Null orders clear every circle.
	/// </summary>
	public void HighlightOrders(int[] orders)
	{
        int numToEnable = orders == null ? 0 : orders.Length;

        TopPanel topPanel = GameController.shared.currentPanel;

        EnableUnmaskerCircles(numToEnable);

        for (int i = 0; i < numToEnable; i++)
        {
            Vector3 orderPos = topPanel.GetGlobalPositionForOrder(orders[i]-1);
            orderPos.z = 1.0f;
            circleUnmaskers[i].transform.localPosition = orderPos;
        }
	}

    void OnEnable()
    {
        // This runs whenever the layer is enabled, including after UnmaskFull, so the quad is
        // resized to the current screen.
        StretchToFullScreen();
    }
}
