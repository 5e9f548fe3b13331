/*
 * Declares two JSON object types with no members of their own beyond JSONClass.
 */
using SimpleJSON;

namespace Rendavio.Online.RendezVous
{
    public class ContentProfile : JSONClass
    {

    }
    public class ContentProfiles : JSONClass
    {

    }
}
