/*
 * Builds a bug report popup by hand inside the lobby and submits it twice. The first submit has
 * only a title and must send nothing. The second has the long text and a type, and must reach the
 * server's recorded reports exactly once, with the fields mapped from the inputs.
 */
using ProgramServer;
using UnityEngine;
using Xunit;

namespace Program.Tests.AStart
{
    // Bug reports from the menu's settings: sent to the labs API once the form is complete.
    public class BugReportTests : StartRun
    {
        [Fact]
        public void ABugReportIsSentOnlyOnceItsFormIsComplete()
        {
            StartToLobby();
            var popup = new GameObject("Bug report");
            // The popup stays inactive until every field is wired, so its components start with
            // the fields already in place.
            popup.SetActive(false);
            var report = popup.AddComponent<VXRLBugReporting>();
            var shortDesc = new GameObject("Short").AddComponent<NewVXRLInputField>();
            var longDesc = new GameObject("Long").AddComponent<NewVXRLInputField>();
            var type = new GameObject("Type").AddComponent<TMPro.TMP_Dropdown>();
            Set(report, "shortDescField", shortDesc);
            Set(report, "longDescField", longDesc);
            Set(report, "bugTypeDropdown", type);
            var sent = new GameObject("Sent");
            sent.SetActive(false);
            Set(report, "submittedSection", new GameObject("Submitted"));
            Set(report, "submittedText", sent);
            popup.SetActive(true);

            shortDesc.SetText("Door stuck");
            report.Submit();
            // A few frames give any send time to show the sent marker, which must stay hidden
            // while the long description and type are missing.
            EngineLoop.Run(5);
            Assert.False(sent.activeSelf);

            longDesc.SetText("The lab door does not open.");
            // Index 4, whose option text is checked at the end, is sent as the "crash" type.
            type.value = 4;
            report.Submit();

            Assert.True(EngineLoop.RunUntil(() => sent.activeSelf, 600));
            // Single also proves that the first, incomplete submit was never recorded.
            var form = Assert.Single(RoutesStart.Reports);
            Assert.Equal("brabemex", form["product"]);
            Assert.Equal("crash", form["type"]);
            Assert.Equal("Door stuck", form["title"]);
            Assert.Equal("The lab door does not open.", form["steps"]);
            // The type options show their entries' texts.
            Assert.Equal("Crash in a Room", type.options[4].text);
        }
    }
}
