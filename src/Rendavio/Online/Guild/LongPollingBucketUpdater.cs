using System;
using System.Collections.Generic;
using Rendavio.Online.OMS;
using UnityEngine;

namespace Rendavio.Online.Guild
{
    /// <summary>
    /// Follows one bucket of a guild's Houston game session (the chat is the "log" bucket
    /// "guild_chatroom"). While listening, one long-poll request is always pending: the server
    /// answers as soon as the bucket has something new, or after its long-poll wait with nothing.
    /// A "log" bucket is read from the entry after the last one received (end = entries already
    /// held) and new entries are appended to Content; an "object" bucket is read from the last
    /// "cas" seen and its reply replaces Content. OnDataChanged fires on the main thread whenever
    /// Content changed.
    /// </summary>
    public class LongPollingBucketUpdater : ILogger
    {
        /// <summary>
        /// Wait before polling again after a failed request or while the guild has no session.
        /// </summary>
        private const float c_retryDelay = 5f;

        private readonly GuildService m_service;
        private readonly List<GameSessionBucketData> m_content = new List<GameSessionBucketData>();

        private bool m_isListening;
        // Raised by every start and stop, so an answer to a poll sent before is dropped.
        private int m_pollGeneration;
        private string m_resumeValue;

        public LongPollingBucketUpdater(GuildService service)
        {
            m_service = service;
        }

        public event Action OnDataChanged;

        public long GuildId { get; set; }
        public string Bucket { get; set; }
        public string BucketType { get; set; }

        public List<GameSessionBucketData> Content
        {
            get { return m_content; }
        }

        public string LogPrefix { get { return "[BucketUpdater " + Bucket + "] "; } }

        /// <summary>
        /// Sends the first poll at once. Content already received is kept, so listening again
        /// only asks for what is new.
        /// </summary>
        public void StartListening()
        {
            if (m_isListening)
            {
                return;
            }

            m_isListening = true;
            ++m_pollGeneration;
            Poll(m_pollGeneration);
        }

        /// <summary>
        /// The pending poll is not cancelled on the server, but its answer is ignored.
        /// </summary>
        public void StopListening()
        {
            m_isListening = false;
            ++m_pollGeneration;
        }

        private void Poll(int generation)
        {
            if (!IsCurrent(generation))
            {
                return;
            }

            string gameSessionId = m_service.GetGameSessionId(GuildId);
            if (string.IsNullOrEmpty(gameSessionId))
            {
                // The guild info is not cached yet (or has no session): fetch it, then try again.
                var clanRequest = m_service.RequestClanInfo(GuildId);
                clanRequest.MainThreadThen += () =>
                {
                    PollLater(generation, string.IsNullOrEmpty(m_service.GetGameSessionId(GuildId)) ? c_retryDelay : 0f);
                };
                clanRequest.MainThreadExcept += () =>
                {
                    PollLater(generation, c_retryDelay);
                };
                return;
            }

            AsyncValue<GameSessionBucketData[]> request = m_service.RequestLogBucketDataLongPoll(gameSessionId, Bucket, BucketType, m_resumeValue);
            request.MainThreadThen += () =>
            {
                if (!IsCurrent(generation))
                {
                    return;
                }
                if (Receive(request.Value) && OnDataChanged != null)
                {
                    OnDataChanged();
                }
                Poll(generation);
            };
            request.MainThreadExcept += () =>
            {
                if (!IsCurrent(generation))
                {
                    return;
                }
                this.LogWarning("poll failed, retrying in " + c_retryDelay + " s");
                PollLater(generation, c_retryDelay);
            };
        }

        /// <summary>
        /// Returns true when Content changed.
        /// </summary>
        private bool Receive(GameSessionBucketData[] entries)
        {
            if (entries == null || entries.Length == 0)
            {
                return false;
            }

            if (BucketType == "object")
            {
                m_content.Clear();
                m_content.AddRange(entries);
                string cas = entries[entries.Length - 1]["cas"].Value;
                if (!string.IsNullOrEmpty(cas))
                {
                    m_resumeValue = cas;
                }
            }
            else
            {
                m_content.AddRange(entries);
                m_resumeValue = Convert.ToString(m_content.Count);
            }
            return true;
        }

        private bool IsCurrent(int generation)
        {
            return m_isListening && generation == m_pollGeneration;
        }

        /// <summary>
        /// Waits on the online tick (real time), so the retry is not bound to any scene object.
        /// </summary>
        private void PollLater(int generation, float delay)
        {
            if (!IsCurrent(generation))
            {
                return;
            }

            if (delay <= 0f)
            {
                Poll(generation);
                return;
            }

            float dueTime = Time.realtimeSinceStartup + delay;
            var wait = new Async();
            wait.Updated += () =>
            {
                if (Time.realtimeSinceStartup >= dueTime)
                {
                    wait.EmitThen();
                }
            };
            wait.MainThreadThen += () =>
            {
                Poll(generation);
            };
        }
    }
}
