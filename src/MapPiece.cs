using UnityEngine;
using System.Collections;

/// <summary>
/// A map background piece whose sprites load on demand and unload when it is out of range.
/// </summary>
public class MapPiece : MonoBehaviour 
{
	private GameObject container;
	private string[] spritesToLoad;
	private GameObject prefab;
	private int loadIndex;
	private Sprite[] loadedSprites;

	private bool _isReady = false;
	public bool isReady
	{
		get
		{
			return _isReady;
		}
	}

	private bool _isLoading = false;
	public bool isLoading
	{
		get
		{
			return _isLoading;
		}
	}
	
	private bool willUnload = false;

	private float _spriteWidth;

	public float SpriteWidth()
	{
		return _spriteWidth;
	}

	/// <summary>Usually called from within Awake to prepare the MapPiece</summary>
	/// <param name="bgSpritesToLoad">A comma-separated string that contains the names of the sprites</param>
	/// <param name="bgPrefab">The prefab to load the sprite in to once loaded</param>
	public void Init(string bgSpritesToLoad, GameObject bgPrefab)
	{
		spritesToLoad = bgSpritesToLoad.Split(',');
		
		// Get the width of the first sprite only so that we can scale all sprites within the MapPiece
		if(spritesToLoad.Length > 0)
		{
			string currentImageSuffix = UIController.imageSuffix;
			// "-ipadhd" is treated the same as "-ipad".
			if(currentImageSuffix == "-ipadhd") currentImageSuffix = "-ipad"; // WORKAROUND UNTILL WE HAVE AN IPAD PRO SETUP
			if(currentImageSuffix == "-ipad")
			{

				// A fixed width in world units, set from the image suffix rather than measured
				// from a sprite; Map scales everything by it.
				_spriteWidth = 7.68f;
			}
			else
			{
				_spriteWidth = 6.4f;
			}
		}

		prefab = bgPrefab;
		// Sized by the string's character count, not by the number of names, so the array is
		// longer than needed; only index 0 is shown.
		loadedSprites = new Sprite[bgSpritesToLoad.Length];
	}

	/// <summary>Called by the Map when we should load the sprite based on the file names provided</summary>
	public void Load(bool asyncLoad = true)
	{
		// If we are loading or we are ready already, don't bother doing anything
		if(_isReady || _isLoading)
		{
			return;
		}

		_isLoading = true;
		willUnload = false;
		// The synchronous path loads and shows only the first sprite name.
		if(asyncLoad)
		{
			loadIndex = 0;
			StartCoroutine(LoadSprite(loadIndex));
		}
		else
		{
			string loadName = spritesToLoad[0];
			loadedSprites[0] = Resources.Load<Sprite>("Map/" + loadName );
			SetBg();
		}
	}

	/// <summary>Can be called from outside at anytime. When we are not visible we should unload so we don't keep sprites loaded we don't need in RAM</summary>
	public void Unload(bool force = false)
	{
		// If we are not ready and we are not loading just return early - there is nothing to unload
		if(force == false && _isReady == false && _isLoading == false)
		{
			return;
		}

		// While loading, unloading is deferred; LoadSprite checks willUnload and then forces it.
		if(force || _isLoading == false)
		{
			// Destroy the container
			Destroy(container);
			container = null;
			
			_isReady = false;
			_isLoading = false;
			
			for(int i = 0; i < loadedSprites.Length; i++)
			{
				// Unload all the assets
				Sprite sprite = loadedSprites[i];
				if(sprite != null)
				{
					Resources.UnloadAsset(sprite);
					loadedSprites[i] = null;
				}
			}
			
			willUnload = false;
		}
		else
		{
			// Mark unload so we will unload after the current sprite done loading
			willUnload = true;
		}
	}

	void OnDestroy()
	{
		Unload(true);
	}

	/// <summary>Private function used to load sprites one at a time from the list passed to Init</summary>
	private IEnumerator LoadSprite(int index, bool loadAsync = true)
	{
		// The async branch below never runs, so each sprite loads synchronously inside the
		// coroutine.
		loadAsync = false; // async tends to crash so we turn it off
		// Get the file name to load the sprite
		string spriteName = spritesToLoad[index];
		
		if(loadAsync)
		{
			ResourceRequest request = Resources.LoadAsync("Map/" + spriteName);
			yield return request;
			
			loadedSprites[index] = request.asset as Sprite;
		}
		else
		{
			// Load the not async
			loadedSprites[index] = Resources.Load<Sprite>("Map/" + spriteName);
		}
		
		// This should be serial so we know our sprite is done - then load the next one
		if(willUnload == false)
		{
			LoadNextSprite(loadAsync);
		}
		else
		{
			Unload(true);
		}
	}

	/// <summary>Called when a single sprite has been load to either, start the next sprite coroutine or set the background if we are done loading all sprites</summary>
	private void LoadNextSprite(bool loadAsync)
	{
		// If we are not done loading, load the next sprite
		if(loadIndex < spritesToLoad.Length - 1)
		{
			StartCoroutine(LoadSprite(++loadIndex, loadAsync));
		}
		else
		{
			// All done, set the bg
			SetBg();
		}
	}

	/// <summary>Called when all the sprites for this piece are loaded</summary>
	private void SetBg()
	{
		container = (GameObject)Instantiate(prefab);
		Transform tr = container.transform;
		tr.parent = transform;
		tr.localPosition = Vector3.zero;

		if(loadedSprites.Length > 0)
		{
			container.GetComponent<SpriteRenderer>().sprite = loadedSprites[0];
		}

		// The slight z scale is kept as is; x and y stay at 1.
		tr.localScale = new Vector3(1.0f,1,1.02f);
		
		_isReady = true;
		_isLoading = false;
	}
}
