/*
 * Sets up Firebase Cloud Messaging when the component starts and forwards incoming push messages
 * and registration tokens as events. Start checks Firebase dependencies and tries
 * FixDependenciesAsync when they are missing. Only once they are available does it hook the
 * MessageReceived and TokenReceived handlers and subscribe to topic. Each handler turns the
 * Firebase arguments into plain values and dispatches either EVENT_MESSAGE with a
 * GoogleFirebaseMessage or EVENT_GET_TOKEN with the token string. The latest token is also kept in
 * token.
 */
using System;
using UnityEngine;
using Firebase;
using Firebase.Messaging;

namespace Zenbenia.Unity.Platform
{
    public class GGoogleFireBase : GMonoBehaviour
    {
        /// <summary>
        /// Plain copy of one received message. Title and body stay null when there is no
        /// notification part, and data stays empty when there are no data pairs.
        /// </summary>
        public class GoogleFirebaseMessage
        {
            public string           title;
            public string           from;
            public string           body;
            public Dic<string,string> data = new Dic<string, string>();
        }

        public const string EVENT_MESSAGE       = "OnFirebaseMessage";
        public const string EVENT_GET_TOKEN     = "OnFirebaseGetToken";
        /// <summary>
        /// Must be set before initialization runs, because InitializeFirebase reads it only once.
        /// </summary>
        public string       topic               = string.Empty;
        
        /// <summary>
        /// Holds UnavailableOther until the first check replaces it.
        /// </summary>
        private DependencyStatus    dependencyStatus = DependencyStatus.UnavailableOther;
        protected string            _token = string.Empty;
        public string               token { get { return _token; } }


        public override void Start()
        {
            base.Start();
            try
            {

                dependencyStatus = FirebaseApp.CheckDependencies();
                if (dependencyStatus != DependencyStatus.Available)
                {
                    // The continuation runs after the fix attempt completes and may run off the
                    // main thread. The status is checked again because the fix may not have
                    // succeeded.
                    FirebaseApp.FixDependenciesAsync().ContinueWith(task =>
                    {
                        dependencyStatus = FirebaseApp.CheckDependencies();
                        if (dependencyStatus == DependencyStatus.Available)
                        {
                            InitializeFirebase();
                        }
                        else
                        {
                            Debug.LogError(
                              "Could not resolve all Firebase dependencies: " + dependencyStatus);
                        }
                    });
                }
                else
                {
                    InitializeFirebase();
                }
            }
            catch{  }
        }


        /// <summary>
        /// Reached through exactly one of the two branches in Start: directly or from the
        /// continuation.
        /// </summary>
        private void InitializeFirebase()
        {
            FirebaseMessaging.MessageReceived   += OnMessageReceived;
            FirebaseMessaging.TokenReceived     += OnTokenReceived;
            if (!string.IsNullOrEmpty(topic))
            {
                FirebaseMessaging.Subscribe(topic);
            }
        }

        public void OnMessageReceived(object sender, MessageReceivedEventArgs e)
        {
            GoogleFirebaseMessage msg = new GoogleFirebaseMessage();
            if (e.Message.Notification != null)
            {
                msg.title = e.Message.Notification.Title;
                msg.body = e.Message.Notification.Body;
            }
            // From is copied only when it is non-empty; otherwise msg.from stays null.
            if (e.Message.From.Length > 0)
            {
                msg.from = e.Message.From;
            }
            if (e.Message.Data.Count > 0)
            {
                foreach (var iter in e.Message.Data)
                {
                    msg.data.Add(iter.Key, iter.Value);
                }
            }
            
            dispatchEvent(EVENT_MESSAGE, msg);
        }

        public void OnTokenReceived(object sender, TokenReceivedEventArgs token)
        {
            // The token is cached before dispatch, so listeners that read token inside their
            // handler get the new value.
            _token = token.Token;
            Debug.Log("Firebase OnTokenReceived : " + _token);
            dispatchEvent(EVENT_GET_TOKEN, token.Token);
        }

    }
}
