/*
 * Drives the look of a black hole each frame from the transform of its parent object. Awake gives
 * the body, shadow and particle renderers their own material copies, so per-instance shader values
 * do not spread to shared assets, and OnDestroy releases the body and particle copies. LateUpdate
 * places the body on a plane in front of the look camera, centres the shadow and particles on the
 * parent, and sizes them from the parent's x scale. It then writes position, rotation,
 * event-horizon radius, disk radius and intensity into each copied material, choosing the values
 * by the material's slot index.
 */
using System.Collections;
using System.Collections.Generic;
using System.Dynamic;
using UnityEngine;
using UnityEngine.Rendering;

public class BlackHoleHandler : MonoBehaviour
{
    [SerializeField]
    public Renderer bodyRenderer;
    [SerializeField]
    public Renderer blackRenderer;
    [SerializeField]
    public ParticleSystem particle;
    [SerializeField]
    public Renderer[] particleRenderers;

    /// <summary>
    /// Base event-horizon radius. The shadow is sized at 2.2 times this value, and the shader
    /// radius is this value times the parent scale raised to 0.9.
    /// </summary>
    public float radius = 200f;

    Material blackMaterial;

    Material[] quadMaterials;

    Material[] particleMaterials;

    /// <summary>
    /// Sets where the body is drawn. It is read once in Awake and falls back to Camera.main when
    /// GameCamera.main is null.
    /// </summary>
    Camera lookCamera;

    void Awake() {
        lookCamera = GameCamera.main;
        if(lookCamera == null) {
            lookCamera = Camera.main;
        }

        // Instantiate gives this object its own copy, so the SetFloat and SetVector calls in
        // LateUpdate change only this black hole and not every renderer that shares the asset.
        blackMaterial = Instantiate<Material>(blackRenderer.sharedMaterial);
        blackRenderer.sharedMaterial = blackMaterial;

        Material[] arr = bodyRenderer.sharedMaterials;
        int n = arr.Length;
        quadMaterials = new Material[n];
        for(int i = 0; i < n; i++) {
            quadMaterials[i] = Instantiate<Material>(arr[i]);
        }
        // The copies take effect only once the whole array is assigned back to the renderer.
        bodyRenderer.sharedMaterials = quadMaterials;

        Renderer[] renderers = particleRenderers;
        n = renderers.Length;
        particleMaterials = new Material[n];
        for(int i = 0; i < n; i++) {
            particleMaterials[i] = Instantiate<Material>(renderers[i].sharedMaterial);
            renderers[i].sharedMaterial = particleMaterials[i];
        }
    }

    /// <summary>
    /// The arrays are set to null after their materials are destroyed, so a second call does
    /// nothing.
    /// </summary>
    void OnDestroy() {
        if(quadMaterials != null) {
            Material[] arr = quadMaterials;
            foreach(var t in arr) {
                Destroy(t);
            }
            quadMaterials = null;
        }

        if(particleMaterials != null) {
            Material[] arr = particleMaterials;
            foreach(var t in arr) {
                Destroy(t);
            }
            particleMaterials = null;
        }
    }

    float farRadius => radius * 10f;

    void LateUpdate() {
        Transform parent = transform.parent;
        // Position of the BlackHole, the right center of the 'sphereShadow'
        Vector3 bhPos = parent == null ? Vector3.zero : parent.position;
        Quaternion rotation = parent == null ? Quaternion.identity : parent.rotation;
        // Only the x component of the parent scale is read; the y and z components are ignored.
        float scale = parent == null ? 1f : parent.localScale.x;
        float scaleOrigin = scale;
        // Pow it to make the black hole visual more intense in player's perspective
        scale = Mathf.Pow(scale, 0.9f);
        // The quaternion is packed as x, y, z, w so the shaders can read it as _Rotation.
        Vector4 rotV = new Vector4(rotation.x, rotation.y, rotation.z, rotation.w);
        Vector3 camPosition = lookCamera.transform.localPosition;
        Vector3 camForward = lookCamera.transform.forward;
        var localShadow = bhPos - camPosition;
        // Fades the effect in with scale. It is 0 at a scale of 0.02 or below and 1 at 0.06 or
        // above; a scale of 0.04 gives 0.04*25-0.5 = 0.5.
        float visibility = Mathf.Clamp01(scaleOrigin * 25f - 0.5f);
        // Projected distance to the camera facing plane
        float proP = Vector3.Dot(camForward, localShadow);
        // Keep the black hole at least 10 units in front of the camera
        var placementDist = Mathf.Max(10f, proP);
        // Make the blackhole drawn to the camera surface, let the depth testing handled by Renderer Queue
        transform.position = camPosition + camForward * placementDist;
        // The scale is 9 times the placement distance divided by the raw parent scale, so the body
        // grows with distance and keeps a similar screen size. A distance of 100 with a scale of 2
        // gives 450.
        bodyRenderer.transform.localScale = new Vector3(placementDist * 9f / scaleOrigin, placementDist * 9f / scaleOrigin, placementDist * 9f / scaleOrigin);

        // With radius 200 and parent scale 1, sp is 200 and sizes is 1; a parent scale of 0.5
        // gives sp = 200*0.5^0.9, about 107.
        float sp = radius * scale;         // shadow proj radius
        float sizes = sp / 200f;

        // black shadow
        blackRenderer.transform.position = bhPos;
        blackRenderer.transform.rotation = rotation;
        blackRenderer.transform.localScale = new Vector3(radius * 2.2f, radius * 2.2f, radius * 2.2f);
        
        // particles
        particle.transform.position = bhPos;
        particle.transform.rotation = rotation;
        // Particle scale follows sizes but is divided by the raw parent scale, like the body.
        particle.transform.localScale = new Vector3(sizes / scaleOrigin, sizes / scaleOrigin, sizes / scaleOrigin);

        // All three parts switch off together once visibility is near zero, which happens at a
        // parent scale of about 0.02 or below.
        particle.gameObject.SetActive(visibility > 0.001f);
        blackRenderer.gameObject.SetActive(visibility > 0.001f);
        bodyRenderer.gameObject.SetActive(visibility > 0.001f);

        // Set shader parameters
        foreach(var mat in quadMaterials) {
            // The body and particle materials receive the same centre, orientation and radius, so
            // both sets of shaders agree.
            mat.SetVector("_Position", bhPos);
            mat.SetVector("_Rotation", rotV);
            mat.SetFloat("_EventHorzRadius", sp);
        }
        foreach(var mat in particleMaterials) {
            mat.SetVector("_Position", bhPos);
            mat.SetVector("_Rotation", rotV);
            mat.SetFloat("_EventHorzRadius", sp);
        }

        // Set visuals for PBR
        if(quadMaterials.Length >= 1) {
            // Each body slot has fixed multipliers. Slot 0 gets a disk radius of 5*sp and an
            // intensity of 1.6*visibility. The length checks let a renderer with fewer materials
            // skip the later slots.
            quadMaterials[0].SetFloat("_AcdiskRadius", sp * 5f);
            quadMaterials[0].SetFloat("_Multiplier", visibility * 1.6f);
        }
        // Set visuals for GRa
        if(quadMaterials.Length >= 2) {
            quadMaterials[1].SetFloat("_AcdiskRadius", sp * 1.5f);
            quadMaterials[1].SetFloat("_Multiplier", visibility * 22f);
        }
        // PBR BlackBotm
        if(quadMaterials.Length >= 3) {
            quadMaterials[2].SetFloat("_AcdiskRadius", sp * 3f);
            quadMaterials[2].SetFloat("_Multiplier", visibility * 4f);
        }
        // PBR Glare
        if(quadMaterials.Length >= 4) {
            quadMaterials[3].SetFloat("_AcdiskRadius", sp * 10f);
            quadMaterials[3].SetFloat("_Multiplier", visibility * 0.3f);
        }
        if(particleMaterials.Length >= 1) {
            particleMaterials[0].SetFloat("_AcdiskRadius", sp * 6f);
            // The particle slots also get _Size scaled by sizes; with sizes = 1, slot 0 gets a
            // size of 70 on each axis.
            particleMaterials[0].SetVector("_Size", new Vector4(70f * sizes, 70f * sizes, 70f * sizes, 0f));
            particleMaterials[0].SetFloat("_Multiplier", visibility * 5f);
        }
        if(particleMaterials.Length >= 2) {
            particleMaterials[1].SetFloat("_AcdiskRadius", sp * 5f);
            particleMaterials[1].SetVector("_Size", new Vector4(180f * sizes, 80f * sizes, 100f * sizes, 0f));
            particleMaterials[1].SetFloat("_Multiplier", visibility * 4f);
        }
        if(particleMaterials.Length >= 3) {
            particleMaterials[2].SetFloat("_AcdiskRadius", sp * 5f);
            particleMaterials[2].SetVector("_Size", new Vector4(200f * sizes, 80f * sizes, 100f * sizes, 0f));
            particleMaterials[2].SetFloat("_Multiplier", visibility * 7f);
        }
        if(particleMaterials.Length >= 4) {
            particleMaterials[3].SetFloat("_AcdiskRadius", sp * 9f);
            particleMaterials[3].SetVector("_Size", new Vector4(200f * sizes, 80f * sizes, 100f * sizes, 0f));
            particleMaterials[3].SetFloat("_Multiplier", visibility * 5f);
        }
    }
}
