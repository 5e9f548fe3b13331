/// <summary>
/// Lazy singleton for plain classes: the instance is built on first access with new T().
/// </summary>
public class Singleton<T> where T : class, new()
{
    private static T m_instance;

    protected Singleton()
    {
    }

    public static T Instance
    {
        get
        {
            if (m_instance == null)
            {
                m_instance = new T();
            }
            return m_instance;
        }
    }
}
