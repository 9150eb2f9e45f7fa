using UnityEngine;
# if UNITY_EDITOR
using UnityEditor;
# endif
using System.Collections.Generic;

[AddComponentMenu("Tools/AssetList")]
public partial class AssetList : MonoBehaviour
{

	// To list all assets from Unity-Editor
	public List<Object> Assets = new List<Object>();
    public bool loadFolder = false;
    public string folderPath = "";
	
# if UNITY_EDITOR
    void OnValidate(){

        // Only run this whenever it is changed

        if( loadFolder ){
            loadFolder = false;
            // Fill assets with the ones in the folderPath
            if( folderPath != "" && folderPath != null ){
                if( folderPath[folderPath.Length-1] != '/' ){
                    folderPath += '/';
                }
                // Supported types empty for now.
                List<string> types = new List<string>();

                List<GameObject> Objets = LoadPrimaryAssets( folderPath , ref types );

                Debug.Log("Loaded " + Objets.Count + ( Objets.Count == 1 ? " file." : " files." ) );

                // Clean Assets
                Assets = new List<Object>();
                foreach( var Item in Objets ){
                    Assets.Add( Item );
                }
            }
        }

    }

# endif

}
