/*
 * Carries an HTTP failure as an exception. The constructor formats the HTTP code, error code and
 * message into a JSON string and passes it to AsString, which parses it with SimpleJSON and keeps
 * the message field as the exception's Message.
 */
using System;
using SimpleJSON;

namespace Rendavio.Online
{
class OnlineException : Exception
{
    
}

    class HttpError : OnlineException
    {
    private string m_data;
    private JSONNode m_json;

    public HttpError(int httpCode, string errorCode, string errorMsg)
    {
        string asString = string.Format("{{ \"httpCode\": {0}, \"errorCode\": \"{1}\", \"message\": \"{2}\"}}", httpCode, errorCode, errorMsg);
        AsString = asString;
        HttpCodeInt = httpCode;
    }

    public JSONNode AsJSon
    {
        get { return m_json; }
    }

    public int HttpCodeInt { get; private set; }

    public string HttpCode
    {
        get { return AsJSon.AsObject["httpCode"].Value; }
    }

    public string AsString
    {
        get { 
            return m_data; 
        }
        set {
            m_data = value;
            try {
			m_json = JSON.Parse(m_data);
            if (m_json != null && m_json["message"] != null)
            {
                // After a successful parse m_data holds only the message: code 404 with message
                // "Not found" gives Message "Not found". If parsing throws, m_data keeps the whole
                // string.
                m_data = m_json["message"].Value;
            }
            }
            catch(Exception)
            {
            }
        }
    }

    public override string Message
    {
        get { return m_data; }
    }
}
}
