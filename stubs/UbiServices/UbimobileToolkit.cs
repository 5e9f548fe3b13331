// Stand-in for the UbimobileToolkit Unity plugin: the stored ubimobile access token per environment.
using System;
using System.Collections.Generic;

/// <summary>
/// Keeps the device's ubimobile access token for each environment. get returns the saved token,
/// or, when none is saved, a newly issued one that is kept only once save is called (after a
/// session succeeded with it); delete forgets the saved token.
/// </summary>
public class UbimobileToolkit
{
    public enum UbiservicesEnvironment
    {
        PROD,
        UAT
    }

    private static readonly UbimobileToolkit s_instance = new UbimobileToolkit();

    private readonly Dictionary<UbiservicesEnvironment, string> m_savedTokens = new Dictionary<UbiservicesEnvironment, string>();
    private readonly Dictionary<UbiservicesEnvironment, string> m_issuedTokens = new Dictionary<UbiservicesEnvironment, string>();

    public static UbimobileToolkit instance
    {
        get { return s_instance; }
    }

    public string ubimobileAccessToken_get(UbiservicesEnvironment env)
    {
        string token;
        if (m_savedTokens.TryGetValue(env, out token))
        {
            return token;
        }
        if (!m_issuedTokens.TryGetValue(env, out token))
        {
            token = Guid.NewGuid().ToString("N");
            m_issuedTokens[env] = token;
        }
        return token;
    }

    public bool ubimobileAccessToken_save(UbiservicesEnvironment env, string token)
    {
        if (string.IsNullOrEmpty(token) || token == "null")
        {
            return false;
        }
        m_savedTokens[env] = token;
        m_issuedTokens.Remove(env);
        return true;
    }

    public void ubimobileAccessToken_delete(UbiservicesEnvironment env)
    {
        m_savedTokens.Remove(env);
        m_issuedTokens.Remove(env);
    }
}
