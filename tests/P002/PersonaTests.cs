/*
 * Checks loading and saving of personas held as JSON files under DataRoot/personas. An agent set
 * to use a persona takes its name and instructions from the file and writes changed instructions
 * back. The persona API creates and reads personas by id, and loading an unknown id fails without
 * changing the agent. Asynchronous calls start on the engine loop, and their tasks are awaited
 * with Until before results are read.
 */
using System.IO;
using System.Threading.Tasks;
using BRATAREL;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

namespace Program.Tests.P002
{
    public class PersonaTests : AgentRun
    {
        [Fact]
        public void AnAgentTakesItsNameAndInstructionsFromItsPersonaAndSavesThemBack()
        {
            Directory.CreateDirectory(Path.Combine(DataRoot, "personas"));
            // The file is named by the persona id with a .json extension, and its name and
            // system_instructions keys become the agent's name and instructions.
            File.WriteAllText(Path.Combine(DataRoot, "personas", "7.json"), "{\"id\":\"7\",\"name\":\"Nurse Kaz\",\"system_instructions\":\"Explain the ward.\"}");
            Agent agent = MakeAgent("Placeholder", default(Vector3), go =>
            {
                var a = go.GetComponent<Agent>();
                // These are set in the configure callback before the agent initializes, so the
                // persona replaces the placeholder name.
                Set(a, "usePersona", true);
                a.personaId = "7";
            });

            Assert.True(Until(() => agent.Name == "Nurse Kaz"));
            Assert.Equal("Explain the ward.", agent.instructions);

            Task<bool> saved = null;
            // Only the instructions are passed, and the stored file keeps the existing name.
            OnLoop(() => saved = agent.SavePersonaToNexus(instructions: "Explain the ward slowly."));
            Assert.True(Until(() => saved.IsCompleted));
            Assert.True(saved.Result);
            var stored = JObject.Parse(File.ReadAllText(Path.Combine(DataRoot, "personas", "7.json")));
            Assert.Equal("Nurse Kaz", (string)stored["name"]);
            Assert.Equal("Explain the ward slowly.", (string)stored["system_instructions"]);
        }

        [Fact]
        public void ACreatedPersonaCanBeReadBackAndAnUnknownOneIsAnError()
        {
            Task<JObject> created = null;
            OnLoop(() => created = PersonasAPI.CreatePersona("Diego", "Be brief."));
            Assert.True(Until(() => created.IsCompleted));
            // The id comes from the created object and is used for the read-back.
            string id = (string)created.Result["id"];

            Task<JObject> read = null;
            OnLoop(() => read = PersonasAPI.GetPersona(id));
            Assert.True(Until(() => read.IsCompleted));
            Assert.Equal("Diego", (string)read.Result["name"]);

            Task<bool> loaded = null;
            Agent agent = MakeAgent("Nobody");
            OnLoop(() => loaded = agent.LoadPersonaFromNexus("missing"));
            Assert.True(Until(() => loaded.IsCompleted));
            // The failed load returns false and leaves the agent's name as it was.
            Assert.False(loaded.Result);
            Assert.Equal("Nobody", agent.Name);
        }
    }
}
