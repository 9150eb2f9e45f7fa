using UnityEngine;

public class TestBirthStar : MonoBehaviour
{
    public float setMass;
    public float setAge;

    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        // This runs every frame, so the inspector values keep overriding the starting star
        // settings.
        StarGen.specifyBirthStarMass = this.setMass;
        StarGen.specifyBirthStarAge = this.setAge;
    }
}
