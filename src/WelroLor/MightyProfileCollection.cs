/*
 * Presents one array field of a guild's clan JSON as an indexed list of member profiles and their
 * details. The data comes either from a paged Collection object carrying offset, limit and total,
 * or, when no Collection is set, from the owner's ClanInfo.
 */
using SimpleJSON;
using UnityEngine;

namespace WelroLor
{
    public class MightyProfileCollection
    {
        private string m_field;
        private MightyGuild m_owner;

        public MightyProfileCollection(MightyGuild owner, string field)
        {
            m_field = field;
            m_owner = owner;
        }

        public JSONClass BaseCollection
        {
            // The owner's ClanInfo is also the fallback source whenever Collection is null.
            get { return m_owner.ClanInfo; }
        }

        public JSONClass Collection {get;set;}

        /// <summary>
        /// Takes an index over the whole list and makes it page-relative by subtracting Offset. It
        /// reads only when the result is below Limit. For example, with Offset 50 and Limit 50,
        /// index 73 reads entry 23, while index 120 gives 70, which is past the page, so null is
        /// returned.
        /// </summary>
        public JSONNode GetNode(int index, string param)
        {
            JSONNode node = null;
            var json = this.Collection;
            if (json == null)
                json = m_owner.ClanInfo;
            int localIndex = index - Offset;
            if (localIndex < Limit)
                node = json[m_field][localIndex][param];
            return node;
        }

        public JSONArray JSon
        {
            get
            {
                var json = this.Collection;
                if (json == null)
                    json = m_owner.ClanInfo;
                // Without any source, an empty array is returned instead of null.
                if (json == null)
                    return new JSONArray();
                return json[m_field].AsArray;
            }
        }

        public string GetRole(int index)
        {
            // Each detail getter returns an empty string when GetNode finds no node.
            var jsonValue = GetNode(index, "role");
            return jsonValue != null ? jsonValue.Value : string.Empty;
        }
        
        public string GetBanDate(int index)
        {
            var jsonValue = GetNode(index, "banDate");
            return jsonValue != null ? jsonValue.Value : string.Empty;
        }
        
        public string GetBanReason(int index)
        {
            var jsonValue = GetNode(index, "reason");
            return jsonValue != null ? jsonValue.Value : string.Empty;
        }
        
        public string GetInvitationDate(int index)
        {
            var jsonValue = GetNode(index, "creationDate");
            return jsonValue != null ? jsonValue.Value : string.Empty;
        }
        
        public string GetInvitationMessage(int index)
        {
            var jsonValue = GetNode(index, "message");
            return jsonValue != null ? jsonValue.Value : string.Empty;
        }
        
        public MightyOnlineProfile GetInviter(int index)
        {
            var jsonValue = GetNode(index, "inviter");
            // A new profile is built on every call, and setting its ProfileId can start a fetch.
            return jsonValue != null ? new MightyOnlineProfile() { ProfileId = jsonValue.Value } : null;
        }

        public MightyOnlineProfile this[int index]
        {
            get
            {
                JSONNode member = null;
                // Invitation entries name the invited player under "invitee". Every other field
                // uses "profileId".
                if (m_field == "invitations")
                    member = GetNode(index, "invitee");
                else
                    member = GetNode(index, "profileId");
                return member != null ? new MightyOnlineProfile() { ProfileId = member.Value } : null;
            }
        }

        public int Offset
        {
            // Without a paged Collection the data is treated as starting at index 0.
            get { return Collection != null ? Collection["offset"].AsInt : 0; }
        }

        public int Count
        {
            get
            {
                if (Collection == null)
                {
                    if (m_owner.ClanInfo == null)
                        return 0;
                    // The count is read from a sibling key named after the field. For example,
                    // field "bans" reads "bansCount".
                    return m_owner.ClanInfo[m_field + "Count"].AsInt;
                }
                else
                    return Collection["total"].AsInt; 
            }
        }

        public int Limit
        {
            get 
            {
                // Without a paged Collection, at most 50 entries are addressable through GetNode.
                if (Collection == null)
                    return 50;
                return Collection["limit"].AsInt; 
            }
        }
    }
}
