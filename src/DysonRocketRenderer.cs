public class DysonRocketRenderer
{
}
