/// <summary>
/// Wraps one public int, set by the constructor or directly.
/// </summary>
public class Mutex
{
    public int mutex;

    public Mutex()
    {
    }

    public Mutex(int _m)
    {
        this.mutex = _m;
    }
}
