/*
 * Collects a new account's email and password in a popup and reports the result by event. OK
 * validates the input and dispatches EVENT_OK, leaving the values in the email and password
 * properties; cancel dispatches EVENT_CANCEL.
 */
using UnityEngine;
using System;

using Zenbenia.Unity;

namespace CA.LogInUI
{
    using UI;

    public class PopNewAccount : GMonoBehaviour
    {
        public const string PREFAB = "Scenes/Login/PopNewAccount";

        public const string EVENT_OK = "OnOK";
        public const string EVENT_CANCEL = "OnCancel";

        public UILabel lb_title;
        public UIInput input_email;
        public UIInput input_pass;
        public UIInput input_pass_confirm;
        public CAButton button_ok;
        public CAButton button_cancel;

        new public static PopNewAccount New(Transform parent_transform, string name_of_object = null)
        {
            return LoadResource<PopNewAccount>(PREFAB, parent_transform, name_of_object);
        }

        public string email { get; private set; }
        public string password { get; private set; }

        public override void Awake()
        {
            GNGUI.SetText(lb_title, CAText.Get("LOGIN_NEWACCOUNT"));
            eventManager.AddEventListener(button_ok, EVENT_CLICK, OnClickOk);
            eventManager.AddEventListener(button_cancel, EVENT_CLICK, OnClickCancel);
        }

        public override void Start()
        {
            base.Start();

            UnityEngine.Input.imeCompositionMode = IMECompositionMode.On;
        }

        public void OnClickOk(GEvent e)
        {
            // Checks run in order and stop at the first failure with an alert: an email that is
            // blank after trimming, a password under 4 characters such as "abc", then a
            // confirmation that does not match. Only when all three pass is EVENT_OK sent.
            email = input_email.value.Trim();
            if (email.Length <= 0)
            {
                PopBasic.Alert(string.Empty, CAText.Get("MSG_NEWACCOUNT_INPUT_ID"));
                return;
            }
            // The password is not trimmed, so spaces count toward the length and must match the
            // confirmation exactly.
            password = input_pass.value;
            if (password.Length < 4)
            {
                PopBasic.Alert(string.Empty, CAText.Get("MSG_NEWACCOUNT_INPUT_PW"));
                return;
            }
            if (password != input_pass_confirm.value)
            {
                PopBasic.Alert(string.Empty, CAText.Get("MSG_NEWACCOUNT_INPUT_PW_CONFIRM"));
                return;
            }
            dispatchEvent(EVENT_OK);
        }
        public void OnClickCancel(GEvent e) { dispatchEvent(EVENT_CANCEL); }
    }
}
