/*
 * Drives the shared popups inside the emulated Unity host: each test resets the host, builds a
 * popup, fires OnClick at its buttons and advances frames before checking labels, the events it
 * dispatched and whether its object is gone. Each test resets first and last, so a scene-wide
 * search such as FindObjectOfType sees only objects from the current test.
 */
using System.Collections.Generic;
using System.Linq;
using CA.UI;
using UnityEngine;
using Xunit;
using Zenbenia.Unity;

namespace CA.Tests
{
    // J35: the common popups, built from their prefab placeholders and tapped as NGUI taps.
    public class PopupTests
    {
        /// <summary>
        /// Reset comes before the companion registration because the registration is made on the
        /// freshly emptied host; every test calls this before building a popup.
        /// </summary>
        static void Fresh()
        {
            UnityHost.Reset();
            UnityHost.RegisterCompanion(typeof(GSimpleButton), typeof(UIButton));
        }

        /// <summary>
        /// SendMessage calls OnClick on every component of the button's object by name, so the
        /// popup's own click handlers run with no input system.
        /// </summary>
        static void Tap(Component button) => button.gameObject.SendMessage("OnClick");

        [Fact]
        public void ConfirmAnswersTheTappedButtonAndGoes()
        {
            Fresh();
            var heard = new List<string>();
            PopBasic pop = PopBasic.Confirm("Scrap", "Scrap the ship?");
            // All three answers are listened for, so the later check proves that only OnYes fired.
            foreach (string e in new[] { "OnYes", "OnNo", "OnOK" }) pop.addEventListener(e, ev => heard.Add(ev.type));
            UnityHost.Run(2);
            var texts = pop.GetComponentsInChildren<UILabel>().Select(l => l.text).ToList();
            Assert.Contains("Scrap the ship?", texts);
            Assert.Contains("Yes", texts);
            Assert.Contains("No", texts);
            // The yes button is found by its label text, not by its order among the buttons.
            CAButton yes = pop.GetComponentsInChildren<CAButton>().First(b => b.GetComponentInChildren<UILabel>().text == "Yes");
            Tap(yes);
            // Thirty frames let the close finish; Unity's overloaded == null then covers a
            // destroyed popup, and activeInHierarchy covers a hidden one.
            UnityHost.Run(30);
            Assert.Equal(new[] { "OnYes" }, heard);
            Assert.True(pop == null || !pop.gameObject.activeInHierarchy);

            PopBasic alert = PopBasic.Alert(null, "Done.");
            alert.addEventListener("OnOK", ev => heard.Add(ev.type));
            // No frames are run here, so the OK event must arrive during the tap itself.
            Tap(alert.GetComponentInChildren<CAButton>());
            Assert.Equal(new[] { "OnYes", "OnOK" }, heard);
            UnityHost.Reset();
        }

        [Fact]
        public void ToastShowsItsTextThenFadesAway()
        {
            Fresh();
            CAToast toast = CAToast.New("Saved.", 30);
            UnityHost.Run(1);
            Assert.Equal("Saved.", toast.GetComponentInChildren<UILabel>().text);
            Assert.True(toast.gameObject.activeInHierarchy);
            UnityHost.Run(40);
            Assert.True(toast == null || !toast.gameObject.activeInHierarchy);
            UnityHost.Reset();
        }

        [Fact]
        public void TextInputAsksForTextBeforeItConfirms()
        {
            Fresh();
            var heard = new List<string>();
            PopTextInput pop = PopTextInput.New();
            pop.SetTexts("Rename", "A new name", "old");
            pop.addEventListener(PopTextInput.EVENT_OK, ev => heard.Add(pop.text_input));
            pop.input.value = "";
            Tap(pop.btn_ok);
            Assert.Empty(heard);                                  // an alert instead
            // The alert is looked up scene-wide, which works only because Fresh cleared earlier
            // popups.
            Assert.NotNull(Object.FindObjectOfType<PopBasic>());
            pop.input.value = "Sky Harbor";
            Tap(pop.btn_ok);
            Assert.Equal(new[] { "Sky Harbor" }, heard);
            Tap(pop.btn_close);
            UnityHost.Run(30);
            Assert.True(pop == null || !pop.gameObject.activeInHierarchy);
            UnityHost.Reset();
        }
    }
}
