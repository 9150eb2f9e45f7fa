using UnityEngine;

public class TestBlockFactoryLoadingStage : MonoBehaviour
{
    public int maxFactoryLoadingStage = 100;
    
    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        // This is written every frame, so edits in the inspector take effect at once.
        PlanetModelingManager.Debug_LoadingPlanetFactoryMain_MaxStage = maxFactoryLoadingStage;
    }
}
