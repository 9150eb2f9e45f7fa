/// <summary>
/// 一些判断异常的常量值
/// </summary>
public class AbnormalityCheckConstant_0_9_25_2367
{
    /// <summary>
    /// Thresholds for displacement checks. DISPLACEMENT_RECORD_SIZE is the count of records kept.
    /// </summary>
    public const int MAX_FRAME_WALK_DISPLACEMENT = 5000;

    public const int MAX_FRAME_WALK_DISPLACEMENT_SQR = 10000;

    public const int DISPLACEMENT_RECORD_SIZE = 10;
}
