/*
 * Wraps one mailbox message from an online service. Assigning Header extracts the title, type, id,
 * date and status, and the type decides whether the message is read automatically and deleted once
 * read. Read fetches the body into Content and, for delete-on-read types, calls Delete. Delete's
 * main-thread callbacks apply the reward described in Content to the local player profile, save
 * it, and pass this reader to the guild menu. OnMessageDeleted indexes into Content, so Read must
 * have completed first; an exception there is only logged.
 */
using WelroLor;
using Rendavio;
using Rendavio.Online;
using SimpleJSON;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;

namespace WelroLor
{
    public class HoustonMessageReader
    {
        /// <summary>
        /// Backing field; assigning through Header recomputes every derived property.
        /// </summary>
        private JSONNode m_header;
        /// <summary>
        /// Holds the response from Read and stays null until that request's callback runs.
        /// </summary>
        public JSONNode Content;
        
        public bool IsAutoRead { get; private set; }
        public bool IsDeleteOnRead { get; private set; }
        public string Status { get; private set; }

        public JSONNode Header
        {
            get 
            {
                return m_header;
            }

            set 
            {
                m_header = value;

                // Starts from the raw title. If the title is itself JSON text, it is replaced by
                // the first "text" entry of its "text" array, and any parse failure keeps the raw
                // value.
                JSONNode title = Header["title"];
                try 
                {
                    JSONNode tit = JSON.Parse(Header["title"]);
                    title = tit["text"].AsArray.Children.Select(it => it["text"].Value).FirstOrDefault();
                }
                catch(Exception)
                {
                }

                Title = title;

                JSONNode message = null;
                try
                {
                    // The title is parsed a second time because the message type comes from the
                    // "type" field of this embedded JSON and not from a separate header field.
                    message = JSON.Parse(Header["title"]);
                }
                catch (Exception)
                {
                }
                // A title that is not JSON gives type "unknown" and leaves IsAutoRead and
                // IsDeleteOnRead at their previous values, which are false on a new reader.
                if (message == null || message.AsObject == null)
                    MessageType = "unknown";
                else
                {
                    MessageType = message["type"].Value;
                    
                    switch(MessageType)
                    {
                        // Every reward type, popups included, is read automatically and deleted on
                        // read; any other type stays until something else acts on it.
                        case HoustonMessages.Reward_Popup:
                        case HoustonMessages.Reward_Xp:
                        case HoustonMessages.Reward_Currency:
                        case HoustonMessages.Reward_Gear:
                        case HoustonMessages.Reward_Material:
                        case HoustonMessages.Reward_CompleteStory:
                        case HoustonMessages.Reward_UnlockStory:
                            IsAutoRead = true;
                            IsDeleteOnRead = true;
                            break;

                        default:
                            IsAutoRead = false;
                            IsDeleteOnRead = false;
                            break;
                    }
                }

                // These fields are read whatever the outcome of the title parsing above.
                MessageId = Header["message_id"].Value;
                Date = Header["date"].Value;
                Status = Header["status"].Value;
            }
        }

        public string Message { get; private set; }

        public string Title { get; private set; }
        public string MessageType { get; private set; }
        public string MessageId { get; private set; }
        public string Date { get; private set; }

        /// <summary>
        /// True once Read's callback has stored an object node.
        /// </summary>
        public bool IsContentRead 
        {
            get 
            {
                return Content != null && Content.AsObject != null;
            }
        }

        public AsyncValue<JSONNode> Read()
        {
            // Sends the id taken from Header, so Header must be assigned before calling this.
            AsyncValue<JSONNode> request = OnlineMainProcess.OnlineMobileServices.ReadMessage(new Dictionary<string, string>
            {
                {"messageid", MessageId},
            });

            // Deletion is chained inside this callback so that the reward is applied only after
            // Content holds the body.
            request.Then += () => 
            {
                Content = request.Value;

                string contentMessage = string.Empty;
                JSONNode messageContent = Content["message"];
                if (messageContent != null && messageContent.AsObject != null)
                {
                    // Message becomes the first "text" of the nested "message" array and stays
                    // empty when the body has no object under "message".
                    contentMessage = messageContent["message"].AsArray.Children.Select(it => it["text"].Value).FirstOrDefault();
                }
                
                Message = contentMessage;

                if (IsDeleteOnRead)
                    Delete();
            };

            return request;
        }

        /// <summary>
        /// The sign chooses the operation: 50 adds 50, while -20 negates to 20 and spends it. A
        /// zero amount takes the add branch with 0.
        /// </summary>
        public void GiveRemoveCurrency(MightyCurrencyType currencyId, int value)
        {
            if (value >= 0)
                SingletonMonoBehaviour<MightyGlobalData>.Instance.PlayerProfile.Resources.AddCurrency(currencyId, (uint)value);
            else
                SingletonMonoBehaviour<MightyGlobalData>.Instance.PlayerProfile.Resources.SpendCurrency(currencyId, (uint)-value);
        }

        public void OnMessageDeleted()
        {
            StringBuilder content = new StringBuilder();
            
            MightyPlayerProfile profile = SingletonMonoBehaviour<MightyGlobalData>.Instance.PlayerProfile;

            // Reward amounts are read with AsInt from the "message" object of the body fetched by
            // Read.
            JSONNode messageContent = Content["message"];
            switch (MessageType)
            {
                case HoustonMessages.Reward_Xp:
                    JSONNode xpNode = messageContent["Xp"];
                    // Zero or negative values are clamped to 0, so an XP message never removes
                    // experience.
                    profile.Experience.RewardExperience((uint)(xpNode.AsInt > 0 ? xpNode.AsInt : 0));
                    break;

                case HoustonMessages.Reward_Currency:
                    GiveRemoveCurrency(MightyCurrencyType.Soft, messageContent["SoftCurrency"].AsInt);
                    GiveRemoveCurrency(MightyCurrencyType.Hard, messageContent["HardCurrency"].AsInt);
                    GiveRemoveCurrency(MightyCurrencyType.Shard, messageContent["ShardCurrency"].AsInt);
                    break;
                    
                case HoustonMessages.Reward_Gear:
                    string gearName = messageContent["GearUrl"].Value;
                    int gearQuantity = messageContent["GearQuantity"].AsInt;

                    // UrlToGear is called once per unit, so a quantity of 3 makes three calls and
                    // up to three stash additions; a null result skips that unit.
                    if (gearQuantity > 0)
                    {
                        for (int i = 0; i < gearQuantity; ++i)
                        {
                            Gear gear = Gear.UrlToGear(gearName);
                            if (gear != null)
                                profile.Stash.AddStuffToStash(gear);
                        }
                    }
                    break;
                    
                case HoustonMessages.Reward_Material:
                {
                    int materialQuantity = messageContent["MaterialQuantity"].AsInt;
                    // A negative quantity ends this case, while zero goes on and adds nothing.
                    if (materialQuantity < 0)
                        break;

                    string materialName = messageContent["MaterialType"].Value.ToString();
                    // Count serves as the "not parsed" marker. Enum.Parse also accepts numeric
                    // strings, so IsDefined rejects numbers that match no member; an unknown name
                    // throws ArgumentException and leaves the marker in place.
                    MaterialType materialType = MaterialType.Count;
                    try
                    {
                        MaterialType tempMaterialType = (MaterialType)Enum.Parse(typeof(MaterialType), materialName);
                        if (Enum.IsDefined(typeof(MaterialType), tempMaterialType))
                            materialType = tempMaterialType;
                    }
                    catch (System.ArgumentException)
                    {

                    }

                    if (materialType == MaterialType.Count)
                        break;
                        
                    string materialElementName = messageContent["MaterialElement"].Value;
                    MaterialElement materialElement = MaterialElement.Count;
                    try
                    {
                        MaterialElement tempMaterialElement = (MaterialElement)Enum.Parse(typeof(MaterialElement), materialElementName);
                        if (Enum.IsDefined(typeof(MaterialElement), tempMaterialElement))
                            materialElement = tempMaterialElement;
                    }
                    catch(System.ArgumentException)
                    {

                    }

                    if (materialElement == MaterialElement.Count)
                        break;

                    uint[,] materials = SingletonMonoBehaviour<MightyGlobalData>.Instance.PlayerProfile.Resources.Materials;

                    // Adds to the cell at [type, element] in the array the profile returns.
                    materials[(uint)materialType, (uint)materialElement] = materials[(uint)materialType, (uint)materialElement] + (uint)materialQuantity;
                    break;
                }
                    
                case HoustonMessages.Reward_CompleteStory:
                {
                    string questName = messageContent["StoryCastleName"].Value;
                    // The castle is matched by Name and the first match wins; no match ends the
                    // case without changes.
                    CastleData castle = SingletonMonoBehaviour<MightyGlobalData>.Instance.StoryData.CastleList.Where(it => it.Name == questName).FirstOrDefault();
                    string castleId = castle != null ? castle.CastleId : null;
                    if (castleId == null)
                        break;

                    string castleDifficultyName = messageContent["StoryCastleDifficulty"].Value;
                    int questIndex = messageContent["StoryQuestIndex"].AsInt;

                    // Unlike the unlock branch, a failed or undefined parse breaks out of the
                    // switch directly from the try or catch.
                    StoryCastleDifficulty castleDifficulty = StoryCastleDifficulty.COUNT;
                    try
                    {
                        StoryCastleDifficulty tempDifficulty = (StoryCastleDifficulty)Enum.Parse(typeof(StoryCastleDifficulty), castleDifficultyName);
                        if (Enum.IsDefined(typeof(StoryCastleDifficulty), tempDifficulty))
                            castleDifficulty = tempDifficulty;
                        else
                            break;
                    }
                    catch (System.ArgumentException)
                    {
                        break;
                    }

                    if (castleDifficulty != StoryCastleDifficulty.COUNT)
                    {
                        // Steps run in order castle, quest, completion, and each is skipped when
                        // it has already been done, so a repeated message makes no repeated calls.
                        if(!profile.IsStoryCastleUnlocked(castleId))
                            profile.UnlockStoryCastle(castle);

                        if (!profile.IsStoryQuestUnlocked(castleId, castleDifficulty, questIndex))
                            profile.UnlockStoryQuest(castleId, castleDifficulty, questIndex);

                        if (!profile.IsStoryQuestCompleted(castleId, castleDifficulty, questIndex))
                            profile.CompleteStoryQuest(castleId, castleDifficulty, questIndex);
                    }
                    break;
                }
                // Uses the same castle and difficulty lookup as the completion reward but stops
                // after unlocking.
                case HoustonMessages.Reward_UnlockStory:
                {
                    string questName = messageContent["StoryCastleName"].Value;
                    CastleData castle = SingletonMonoBehaviour<MightyGlobalData>.Instance.StoryData.CastleList.Where(it => it.Name == questName).FirstOrDefault();
                    string castleId = castle != null ? castle.CastleId : null;
                    if (castleId == null)
                        break;

                    string castleDifficultyName = messageContent["StoryCastleDifficulty"].Value;
                    int questIndex = messageContent["StoryQuestIndex"].AsInt;

                    StoryCastleDifficulty castleDifficulty = StoryCastleDifficulty.COUNT;
                    try
                    {
                        StoryCastleDifficulty tempDifficulty = (StoryCastleDifficulty)Enum.Parse(typeof(StoryCastleDifficulty), castleDifficultyName);
                        if (Enum.IsDefined(typeof(StoryCastleDifficulty), tempDifficulty))
                            castleDifficulty = tempDifficulty;
                    }
                    catch (System.ArgumentException)
                    {

                    }

                    if (castleDifficulty != StoryCastleDifficulty.COUNT)
                    {
                        if (!profile.IsStoryCastleUnlocked(castleId))
                            profile.UnlockStoryCastle(castle);

                        if (!profile.IsStoryQuestUnlocked(castleId, castleDifficulty, questIndex))
                            profile.UnlockStoryQuest(castleId, castleDifficulty, questIndex);
                    }
                    break;
                }

                // Popups grant nothing and still reach the save below.
                case HoustonMessages.Reward_Popup:
                    break;
            }
            // The grant is kept with the local profile.
            profile.IsDirty = true;
            // Every reward type, including unknown ones, reaches this save; an exception thrown
            // earlier in the method skips it.
            SaveManager.Instance.Save(profile);
        }
        
        /// <summary>
        /// Both callbacks run on the main thread and are wrapped separately, so a failure while
        /// applying the reward is logged without keeping the guild menu from being notified.
        /// </summary>
        public AsyncValue<JSONNode> Delete()
        {
            AsyncValue<JSONNode> request = OnlineMainProcess.OnlineMobileServices.DeleteMessage(new Dictionary<string, string>
            {
                {"messageid", MessageId},
            });

            request.MainThreadThen += () =>
            {
                GuildMenu guildMenu = SingletonMonoBehaviour<MightyMenuSystem>.Instance.GuildMenu;
                try
                {
                    OnMessageDeleted();
                }
                catch (Exception ex)
                {
                    Debug.LogError(ex.ToString());
                }
            };
            request.MainThreadThen += () =>
            {
                GuildMenu guildMenu = SingletonMonoBehaviour<MightyMenuSystem>.Instance.GuildMenu;
                try
                {
                    // Passes this reader so the menu can act on the deleted message.
                    guildMenu.OnHustonMessageDeleted(this);
                }
                catch (Exception ex)
                {
                    Debug.LogError(ex.ToString());
                }
            };

            return request;
        }
    }

    /// <summary>
    /// The type strings are compared against the "type" field parsed from the header title.
    /// </summary>
    public class HoustonMessages
    {
        public const string Reward_Popup = "reward_popup";
        public const string Reward_Xp = "reward_xp";
        public const string Reward_Currency = "reward_currency";
        public const string Reward_Gear = "reward_gear";
        public const string Reward_Material = "reward_material";
        public const string Reward_CompleteStory = "reward_complete_story";
        public const string Reward_UnlockStory = "reward_unlock_story";
    }
}
