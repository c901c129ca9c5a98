/*
 * Thin wrappers that call RestUtility.DispatchRequest to fetch, create and update persona records
 * under one base path. They cast the result to JObject because no audio or texture flag is passed,
 * so the JSON branch produces the value.
 */
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace BRATAREL {
	public class PersonasAPI {
		private const string base_path = "https://vxrservices-staging.azurewebsites.net/api/v1/personas";

		public static async Task<JObject> GetPersona(string persona_id) {
			return (JObject)await BRATAREL.RestUtility.DispatchRequest (
				"GET",
				$"{base_path}/get/{persona_id}"
			);
		}

		public static async Task<JObject> CreatePersona(string name, string instructions) {
			// The body is a JSON object with name and system_instructions keys, encoded as UTF-8
			// bytes so that DispatchRequest sends it as application/json.
			var payload = new JObject() { {"name", name}, {"system_instructions", instructions} };
			var payload_bytes = System.Text.Encoding.UTF8.GetBytes(payload.ToString());
			return (JObject)await BRATAREL.RestUtility.DispatchRequest(
				"POST",
				$"{base_path}/create",
				payload_bytes
			);
		}

		public static async Task<JObject> UpdatePersona(string persona_id, string name, string instructions) {
			var payload = new JObject() { {"name", name}, {"system_instructions", instructions} };
			var payload_bytes = System.Text.Encoding.UTF8.GetBytes(payload.ToString());
			return (JObject)await BRATAREL.RestUtility.DispatchRequest(
				"POST",
				$"{base_path}/update/{persona_id}",
				payload_bytes
			);
		}
	}
}
