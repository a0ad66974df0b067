/*
 * Restricts a camera to a sub-rectangle of the screen in viewport units. It adjusts the projection
 * so the scene stays where it would be at full screen and is clipped rather than squeezed.
 * OnPreRender applies scissorRect before every render.
 */
using UnityEngine;

public class Scissor : MonoBehaviour
{
		public Rect scissorRect = new Rect (0, 0, 1, 1);

		public static void SetScissorRect (Camera cam, Rect r)
		{
				// Edges past the screen are clipped off: an x of -0.2 with width 0.5 becomes x 0
				// with width 0.3.
				if (r.x < 0) {
						r.width += r.x;
						r.x = 0;              
				}
          
				if (r.y < 0) {
						r.height += r.y;
						r.y = 0;
				}
          
				r.width = Mathf.Min (1 - r.x, r.width);
				r.height = Mathf.Min (1 - r.y, r.height);

				cam.rect = new Rect (0, 0, 1, 1);
				cam.ResetProjectionMatrix ();
				Matrix4x4 m1 = cam.projectionMatrix;

				cam.rect = r;
 
				Matrix4x4 m2 = Matrix4x4.TRS (new Vector3 (r.x, r.y, 0), Quaternion.identity, new Vector3 (r.width, r.height, 1));
				// Width and height must be positive here because they are divided by. m3 gives p/w
				// + (1/w - 1), and m4 then adds -2x/w. For r = (0.25, 0, 0.5, 1) that makes x map
				// to 2p + 1 - 1, so full-screen x -0.5 (a quarter of the way across) lands on -1,
				// the new viewport's left edge.
				Matrix4x4 m3 = Matrix4x4.TRS (new Vector3 (1 / r.width - 1, 1 / r.height - 1, 0), Quaternion.identity, new Vector3 (1 / r.width, 1 / r.height, 1));
				Matrix4x4 m4 = Matrix4x4.TRS (new Vector3 (-r.x * 2 / r.width, -r.y * 2 / r.height, 0), Quaternion.identity, Vector3.one);

				cam.projectionMatrix = m4 * m3 * m1;
		}

		private void OnPreRender ()
		{
				SetScissorRect (camera, scissorRect);
		}
}
