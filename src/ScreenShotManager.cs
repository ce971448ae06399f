/*
 * Captures the screen when its button is touched, writes it as a PNG under the persistent data
 * path, hands the file to the Android gallery, and briefly shows a flash object. The capture runs
 * as a coroutine so the pixels are read after the frame finishes rendering. A PlayerPrefs counter
 * goes into each file name and increases after every shot.
 */
using System;
using System.Collections;
using System.IO;
using UnityEngine;

public class ScreenShotManager : MonoBehaviour
{
 	private static ScreenShotManager instance;
    
    public GameObject photoFlash;
    
    public BoundingBoxButton button;
	
	protected string mail = "yourfriendsmail@mail.com";

    public static ScreenShotManager Instance
    {
        get
        {
            // The instance is found lazily by the scene object name "ScreenShot", so that object
            // must exist and carry this component.
            if (instance == null)
            {
				instance = GameObject.Find("ScreenShot").GetComponent<ScreenShotManager>();
            }
            return instance;
        }
    }

    public void Init()
    {
    }

    void Start()
    {
        // The flash starts hidden; if none is assigned, it is looked up by name.
        if(photoFlash == null) photoFlash = GameObject.Find("PhotoFlash");
        photoFlash.renderer.enabled = false;
        button = GetComponent<BoundingBoxButton>();
        button.onTouch += HandleButtononTouch;
    }
    
    private void HandleButtononTouch(BoundingBoxButton _button)
    {
		SaveScreenShot();
    }
    
    public void SaveScreenShot()//in the main thread call this
    {
        StartCoroutine(takeScreenShot());
    }

    protected IEnumerator takeScreenShot()
    {
        Debug.Log("SCREENSHOT");
        // ReadPixels must run after rendering has finished, or it reads an incomplete frame.
        yield return new WaitForEndOfFrame();
        // Both names are built from the counter before it is incremented below, so the gallery
        // name and the saved file use the same id.
        string myimgRoot = "Pony"+ PlayerPrefs.GetInt("SavedScreenId",0).ToString()+DateTime.Now.ToShortTimeString()+".png";
	
		string path = saveScreenshotToSDCard();
                
        EtceteraAndroid.saveImageToGallery(path, myimgRoot);
        
        photoFlash.renderer.enabled = true;
        
		PlayerPrefs.SetInt("SavedScreenId",PlayerPrefs.GetInt("SavedScreenId",0)+1);
		
        // The flash stays visible for 0.2 seconds.
        yield return new WaitForSeconds(0.2f);
        
        photoFlash.renderer.enabled = false;
    }

	private string saveScreenshotToSDCard ()
	{
        var image = new Texture2D(Screen.width, Screen.height, TextureFormat.RGB24, false);

        image.ReadPixels(new Rect(0,0,Screen.width, Screen.height), 0, 0, false);
        
        byte[] bytes = image.EncodeToPNG();

        // The texture is destroyed once its PNG bytes are taken, because only the bytes are needed
        // afterwards.
        GameObject.Destroy(image);

        string path = Path.Combine(Application.persistentDataPath, "Pony"+ PlayerPrefs.GetInt("SavedScreenId",0).ToString()+DateTime.Now.ToShortTimeString()+".png");

        System.IO.File.WriteAllBytes(path, bytes);
        
        return path;
	}
	
	protected void SendFullScreen()
	{

	}
	
    protected string GetiOSDocumentsPath()
    {
        // Drops the last five characters and then the last path segment; for example
        // "/x/y/App.app/Data" becomes "/x/y/App.app", then "/x/y", giving "/x/y/Documents/".
        string path = Application.dataPath.Substring(0, Application.dataPath.Length - 5);
        path = path.Substring(0, path.LastIndexOf('/'));
        return path + "/Documents/";
    }
    
    /// <returns>The android documents path.</returns>
    protected string GetAndroidDocumentsPath()
    {
        string path = Application.persistentDataPath + "/Screenshots/";
        
        return path;
    }
}
