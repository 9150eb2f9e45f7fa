/// <summary>
/// 常量值合集 用来记录核查时要用到的常量
/// </summary>
public class ConfigConstant_0_9_25_2367
{
    /// <summary>
    /// Recipe IDs whose data is compared against the expected values.
    /// </summary>
    public static readonly int[] CHECK_RECIPES = new int[]
    {
        1,
        2,
        3,
        4,
        5,
        6,
        50
    };

    public static readonly int[] CHECK_TECHS = new int[]
    {
        1
    };

    public const int CHECK_TECH_SPEED = 1;

    public const int CHECK_UNIVERSE_OBSERVE_LEVEL = 0;

    /// <summary>
    /// Expected values for sail life, energy rates and mining scales. A game value that differs
    /// from these is what the checks compare against.
    /// </summary>
    public const float CHECK_SOLAR_SAIL_LIFE = 5400f;

    public const float CHECK_SOLAR_ENERGY_LOSS_RATE = 0.7f;

    public const long CHECK_SOLAR_SAIL_ENERGY_PER_TICK = 600L;

    public const long CHECK_DYSON_NODE_ENERGY_PER_TICK = 1600L;

    public const long CHECK_DYSON_FRAME_ENERGY_PER_TICK = 1600L;

    public const long CHECK_DYSON_SHELL_ENERGY_PER_TICK = 250L;

    public const float CHECK_MINING_COST_RATE = 1f;

    public const float CHECK_MINING_SPEED_SCALE = 1f;
}
