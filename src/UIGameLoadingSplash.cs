/*
 * Animates a small three-body gravity simulation on the loading screen, drawing the bodies and the
 * lines between them as UI elements. OnEnable picks one of two random starting arrangements,
 * starts the tweener, shows a random prompt and resets the noise scroll. Update then integrates
 * many fixed small steps per frame, resolves pairwise contact with Collide, and caps speeds. It
 * then copies positions to the body transforms, stretches and rotates the six connection bars, and
 * fades each bar from the scaled pair distances.
 */
using NGPT;
using UnityEngine;
using UnityEngine.UI;

public class UIGameLoadingSplash : MonoBehaviour
{
    /// <summary>
    /// Positions and velocities are in anchored UI units; A starts at the origin in both layouts.
    /// </summary>
    private VectorLF2 pa = VectorLF2.zero;
    private VectorLF2 pb = VectorLF2.zero;
    private VectorLF2 pc = VectorLF2.zero;
    private VectorLF2 va = VectorLF2.zero;
    private VectorLF2 vb = VectorLF2.zero;
    private VectorLF2 vc = VectorLF2.zero;
    private double ma = 4.0;
    private double mb = 2.0;
    private double mc = 1.0;
    /// <summary>
    /// dt is the fixed time per integration step, and G scales the inverse-square pull in Update.
    /// </summary>
    private double G = 120000.0;
    private double dt = 0.00004;
    /// <summary>
    /// The body radii are only used as pairwise sums, giving the contact distance for Collide.
    /// </summary>
    private double ra = 16.0;
    private double rb = 10.0;
    private double rc = 5.0;
    [SerializeField]
    public Tweener tweener;
    [SerializeField]
    public RectTransform bodyCenter;
    [SerializeField]
    public RectTransform bodyA;
    [SerializeField]
    public RectTransform bodyB;
    [SerializeField]
    public RectTransform bodyC;
    [SerializeField]
    public RectTransform connAB;
    [SerializeField]
    public RectTransform connBA;
    [SerializeField]
    public RectTransform connBC;
    [SerializeField]
    public RectTransform connCB;
    [SerializeField]
    public RectTransform connCA;
    [SerializeField]
    public RectTransform connAC;
    [SerializeField]
    public Image connImgAB;
    [SerializeField]
    public Image connImgBA;
    [SerializeField]
    public Image connImgBC;
    [SerializeField]
    public Image connImgCB;
    [SerializeField]
    public Image connImgCA;
    [SerializeField]
    public Image connImgAC;
    [SerializeField]
    public RawImage noiseImage0;
    [SerializeField]
    public RawImage noiseImage1;
    [SerializeField]
    public Text promptText;

    private void OnEnable()
    {
        // Integer Random.Range excludes the upper bound, so layout is 1 or 2 and reverse is 0 or
        // 1.
        int layout = Random.Range(1, 3);
        int reverse = Random.Range(0, 2);
        if (layout == 1)
        {
            ma = 4.0;
            mb = 2.0;
            mc = 1.0;
            // Integer range gives an orbit radius from 67 to 82 inclusive.
            double radiusB = Random.Range(67, 83);
            double radiusC = 150.0;
            pa = VectorLF2.zero;
            pb = (VectorLF2) UnityEngine.Random.insideUnitCircle.normalized * radiusB;
            // The random point in the unit circle, shifted 1.5 away from B's direction, always has
            // a negative dot product with that direction, so C always starts on the far side of A
            // from B.
            pc = ((VectorLF2) UnityEngine.Random.insideUnitCircle - pb.normalized * 1.5).normalized * radiusC;
            // Speed is the circular-orbit value around A plus a fraction of C's mass. For example,
            // with radiusB 75 it is sqrt(120000 × 4.1 / 75) ≈ 81; vc is sqrt(120000 × 4.5 / 150) =
            // 60.
            vb = new VectorLF2(pb.y, -pb.x).normalized * System.Math.Sqrt(G * (ma + mc * 0.1) / radiusB);
            vc = new VectorLF2(pc.y, -pc.x).normalized * System.Math.Sqrt(G * (ma + mb * 0.25) / radiusC);
            if (reverse == 1)
            {
                vb = -vb;
                vc = -vc;
            }
            // Gives A the opposite of the other bodies' momentum, so total momentum is zero and
            // the group does not drift off screen.
            va = -(vb * mb + vc * mc) / ma;
        }
        else if (layout == 2)
        {
            ma = 4.0;
            mb = 2.0;
            mc = 1.0;
            double radiusB = 150.0;
            double radiusC = Random.Range(67, 83);
            pa = VectorLF2.zero;
            pb = (VectorLF2) UnityEngine.Random.insideUnitCircle.normalized * radiusB;
            // A shift of 2.0 keeps C's direction at least 60° past perpendicular from B's side.
            pc = ((VectorLF2) UnityEngine.Random.insideUnitCircle - pb.normalized * 2.0).normalized * radiusC;
            // B orbits at 150 around the A–C pair, so its speed uses the combined distance.
            vb = new VectorLF2(pb.y, -pb.x).normalized * System.Math.Sqrt(G * (ma + mc * 0.25) / (radiusB + radiusC));
            vc = new VectorLF2(pc.y, -pc.x).normalized * System.Math.Sqrt(G * (ma + mb * 0.1) / radiusC);
            if (reverse == 1)
            {
                vb = -vb;
                vc = -vc;
            }
            va = -(vb * mb + vc * mc) / ma;
        }
        tweener.Play0To1();
        int promptCount = LDB.prompts.Length;
        if (promptCount > 0)
        {
            // The text is only changed when prompts exist; otherwise the previous text stays.
            int promptIndex = Random.Range(0, promptCount);
            PromptProto promptProto = LDB.prompts.dataArray[promptIndex];
            promptText.text = promptProto.text;
        }
        // The noise scroll restarts from zero on each enable; Update then drifts the two images in
        // opposite directions.
        Rect noiseRect0 = noiseImage0.uvRect;
        noiseRect0.x = 0.0f;
        noiseImage0.uvRect = noiseRect0;
        Rect noiseRect1 = noiseImage1.uvRect;
        noiseRect1.x = 0.0f;
        noiseImage1.uvRect = noiseRect1;
    }

    private void OnDisable()
    {
        // Rewinds the tween so the next enable starts from the beginning.
        tweener.normalizedTime = 0.0f;
    }

    private void Update()
    {
        // Steps per frame are floor(deltaTime / dt) × 3. At 60 fps that is floor(416.7) × 3 = 1248
        // steps, which is about three times the real elapsed time. A frame shorter than dt runs no
        // steps.
        int steps = (int) (Time.deltaTime / dt) * 3;
        for (int step = 0; step < steps; ++step)
        {
            VectorLF2 diff = pb - pa;
            double sqrDistAB = diff.sqrMagnitude;
            diff = pc - pb;
            double sqrDistBC = diff.sqrMagnitude;
            diff = pa - pc;
            double sqrDistCA = diff.sqrMagnitude;
            double r12 = ra + rb;
            double r23 = rb + rc;
            double r31 = rc + ra;
            diff = pb - pa;
            VectorLF2 dirAB = diff.normalized;
            diff = pc - pb;
            VectorLF2 dirBC = diff.normalized;
            diff = pa - pc;
            VectorLF2 dirCA = diff.normalized;
            // Each acceleration sums two inverse-square pulls toward the other bodies. dirCA
            // points from C to A, so -dirCA pulls A toward C.
            VectorLF2 accA = dirAB * (G * mb / sqrDistAB) - dirCA * (G * mc / sqrDistCA);
            VectorLF2 accB = dirBC * (G * mc / sqrDistBC) - dirAB * (G * ma / sqrDistAB);
            VectorLF2 accC = dirCA * (G * ma / sqrDistCA) - dirBC * (G * mb / sqrDistBC);
            // Velocity is updated before position, a semi-implicit Euler step.
            va += accA * dt;
            pa += va * dt;
            vb += accB * dt;
            pb += vb * dt;
            vc += accC * dt;
            pc += vc * dt;
            // Each pair is checked once per step, in the order A–B, B–C, C–A, after all three
            // bodies have moved.
            Collide(ref va, ref vb, ref pa, ref pb, ma, mb, r12);
            Collide(ref vb, ref vc, ref pb, ref pc, mb, mc, r23);
            Collide(ref vc, ref va, ref pc, ref pa, mc, ma, r31);
            // A squared speed above 90000 means a speed above 300, so the speed is clamped to 300.
            if (va.sqrMagnitude > 90000.0)
                va = va.normalized * 300.0;
            if (vb.sqrMagnitude > 90000.0)
                vb = vb.normalized * 300.0;
            if (vc.sqrMagnitude > 90000.0)
                vc = vc.normalized * 300.0;
        }
        bodyA.anchoredPosition = (Vector2) pa;
        bodyB.anchoredPosition = (Vector2) pb;
        bodyC.anchoredPosition = (Vector2) pc;
        Rect noiseRect0 = noiseImage0.uvRect;
        noiseRect0.x += Time.deltaTime * 0.03f;
        noiseImage0.uvRect = noiseRect0;
        Rect noiseRect1 = noiseImage1.uvRect;
        noiseRect1.x -= Time.deltaTime * 0.03f;
        noiseImage1.uvRect = noiseRect1;
        VectorLF2 ab = pb - pa;
        VectorLF2 bc = pc - pb;
        VectorLF2 ca = pa - pc;
        connBA.sizeDelta = connAB.sizeDelta = new Vector2((float) ab.magnitude, 3f);
        connCB.sizeDelta = connBC.sizeDelta = new Vector2((float) bc.magnitude, 3f);
        connAC.sizeDelta = connCA.sizeDelta = new Vector2((float) ca.magnitude, 3f);
        // Atan2 gives radians; multiplying by 57.29578 converts to degrees for the bar rotation.
        connAB.eulerAngles = new Vector3(0.0f, 0.0f, (float) System.Math.Atan2(ab.y, ab.x) * 57.29578f);
        connBC.eulerAngles = new Vector3(0.0f, 0.0f, (float) System.Math.Atan2(bc.y, bc.x) * 57.29578f);
        connCA.eulerAngles = new Vector3(0.0f, 0.0f, (float) System.Math.Atan2(ca.y, ca.x) * 57.29578f);
        // The reverse bar of each pair points the opposite way with the same length.
        connBA.eulerAngles = new Vector3(0.0f, 0.0f, connAB.eulerAngles.z + 180f);
        connCB.eulerAngles = new Vector3(0.0f, 0.0f, connBC.eulerAngles.z + 180f);
        connAC.eulerAngles = new Vector3(0.0f, 0.0f, connCA.eulerAngles.z + 180f);
        // Each pair's distance is scaled by its own divisor before ranking, so pairs are compared
        // on a different scale from their raw distances.
        double lenAB = ab.magnitude / 6.0;
        double lenBC = bc.magnitude / 5.0;
        double lenCA = ca.magnitude / 4.0;
        double maxLen = lenAB > lenBC ? (lenAB > lenCA ? lenAB : lenCA) : (lenBC > lenCA ? lenBC : lenCA);
        double minLen = lenAB < lenBC ? (lenAB < lenCA ? lenAB : lenCA) : (lenBC < lenCA ? lenBC : lenCA);
        double midLen = lenAB + lenBC + lenCA - maxLen - minLen;
        // The threshold lies between the longest and middle scaled lengths, so the longest edge
        // mostly fades out. For lengths 10, 8 and 5: dz = 9.5 and width ≈ 0.8. The alpha for 10 is
        // -0.125, clamped to 0. The alphas for 8 and 5 clamp to 1. The added 0.0001 keeps the
        // divisor nonzero when all bodies coincide.
        double dz = maxLen * 0.75 + midLen * 0.25;
        double edgeWidth = maxLen * 0.08 + 0.0001;
        float alphaAB = Mathf.Clamp01((float) ((dz - lenAB) / edgeWidth + 0.5));
        float alphaBC = Mathf.Clamp01((float) ((dz - lenBC) / edgeWidth + 0.5));
        float alphaCA = Mathf.Clamp01((float) ((dz - lenCA) / edgeWidth + 0.5));
        // Adds a distance fade: full at a scaled length of 60 or less, zero at 90 or more.
        alphaAB *= Mathf.Clamp01((float) ((90.0 - lenAB) / 30.0));
        alphaBC *= Mathf.Clamp01((float) ((90.0 - lenBC) / 30.0));
        alphaCA *= Mathf.Clamp01((float) ((90.0 - lenCA) / 30.0));
        // Squaring sharpens the fade, and the final alpha is capped at 0.1.
        alphaAB *= alphaAB;
        alphaBC *= alphaBC;
        alphaCA *= alphaCA;
        connImgAB.color = new Color(connImgAB.color.r, connImgAB.color.g, connImgAB.color.b, alphaAB * 0.1f);
        connImgBC.color = new Color(connImgBC.color.r, connImgBC.color.g, connImgBC.color.b, alphaBC * 0.1f);
        connImgCA.color = new Color(connImgCA.color.r, connImgCA.color.g, connImgCA.color.b, alphaCA * 0.1f);
        connImgBA.color = new Color(connImgBA.color.r, connImgBA.color.g, connImgBA.color.b, alphaAB * 0.1f);
        connImgCB.color = new Color(connImgCB.color.r, connImgCB.color.g, connImgCB.color.b, alphaBC * 0.1f);
        connImgAC.color = new Color(connImgAC.color.r, connImgAC.color.g, connImgAC.color.b, alphaCA * 0.1f);
    }

    /// <summary>
    /// Resolves one pair's overlap with a one-dimensional elastic exchange along the line between
    /// centres, then separates the bodies.
    /// </summary>
    private void Collide(ref VectorLF2 v1, ref VectorLF2 v2, ref VectorLF2 p1, ref VectorLF2 p2, double m1, double m2, double r12)
    {
        double sqrDist = (p2 - p1).sqrMagnitude;
        VectorLF2 normal = (p2 - p1).normalized;
        if (sqrDist >= r12 * r12)
            return;
        // Only the component of each velocity heading toward the other body is exchanged. Receding
        // components stay in the tangent part and are left unchanged.
        VectorLF2 v1Normal = normal * System.Math.Max(0.0, v1.x * normal.x + v1.y * normal.y);
        VectorLF2 v2Normal = normal * System.Math.Min(0.0, v2.x * normal.x + v2.y * normal.y);
        VectorLF2 v1Tangent = v1 - v1Normal;
        VectorLF2 v2Tangent = v2 - v2Normal;
        // Standard equal-energy elastic formulas; for equal masses the two normal components
        // simply swap.
        VectorLF2 v1NormalNew = (v1Normal * (m1 - m2) + v2Normal * (2.0 * m2)) / (m1 + m2);
        VectorLF2 v2NormalNew = (v2Normal * (m2 - m1) + v1Normal * (2.0 * m1)) / (m1 + m2);
        v1 = v1Tangent + v1NormalNew;
        v2 = v2Tangent + v2NormalNew;
        // Both bodies are placed symmetrically about their midpoint at 1.00002 × r12 apart, just
        // beyond contact, so the next check does not trigger again.
        VectorLF2 center = (p1 + p2) * 0.5;
        p1 = center - normal * (r12 * 0.50001);
        p2 = center + normal * (r12 * 0.50001);
    }
}
