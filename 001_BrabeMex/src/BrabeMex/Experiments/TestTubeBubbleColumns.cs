/*
 * Turns a test tube into a bubble-column sample whose height depends on its tags. The master
 * client forwards crafting data as an "accept_bubble_data" telegram to every client. Each client
 * then passes the temperature to its NetworkedTempHandler, adds the sample tag plus
 * "bubble_column", and parses the tags into a column height and a list of starting fluids. The
 * height drives the bubbles particle shape and emission rate and is reported through ILength and
 * the translation parameters. For the temperature-dependent sample it is recalculated from
 * tempGraph whenever the temperature changes.
 */
using System.Collections.Generic;
using Photon.Pun;
using TelegramSystem;
using UnityEngine;
using UnityEngine.Serialization;
using BrabeMex.Crafting;
using BrabeMex.Data_Providers;
using BrabeMex.Fluids;
using BrabeMex.Length;
using BrabeMex.Misc;
using BrabeMex.Misc.Tags;
using BrabeMex.Temperature;
using Tags = BrabeMex.Misc.Tags.Tags;

namespace BrabeMex.Experiments
{
    [RequireComponent(typeof(NetworkedTempHandler))]
    public class TestTubeBubbleColumns: MonoBehaviourPun, ICraftingDataReceiver, ILength, ITempReceiver, TelegramSystem.ILazyTelegram
    {
        [SerializeField] private ParticleSystem bubbles;
        [SerializeField] private FluidContainer container;
        [SerializeField] private GraphAsset tempGraph;
        [SerializeField] private Tags tags;
        
        /// <summary>
        /// Column height read by GetLength and the translation text; a value of 0 or less means no
        /// column is shown.
        /// </summary>
        private float _columnHeight;
        private NetworkedTempHandler _tempHandler;
        private bool _bubbleDataParsed;

        public void LazyRegister()
        {
            TelegramSystem.Telegram.Register("accept_bubble_data", photonView, new System.Action<string, float>(AcceptBubbleData));
        }

        private void Start()
        {
            if (!_tempHandler)
            {
                _tempHandler = GetComponent<NetworkedTempHandler>();
            }
        }

        public void AcceptData(GameObject interaction, Dictionary<string, object> data)
        {
            // Only the master relays, so the data is broadcast once. Both keys are required, and
            // the casts below need exactly a string and a boxed float or they throw.
            if (!PhotonNetwork.IsMasterClient || !data.ContainsKey("completion_data") || !data.ContainsKey("temperature"))
            {
                return;
            }
            // RpcTarget.All includes the master, so every client, the sender included, runs
            // AcceptBubbleData.
            photonView.SendTelegram("accept_bubble_data", RpcTarget.All, (string)data["completion_data"], (float)data["temperature"]);
        }

        void AcceptBubbleData(string data, float temp)
        {
            // This telegram can arrive before Start has cached the handler, so the handler is also
            // looked up here.
            if (!_tempHandler)
            {
                _tempHandler = GetComponent<NetworkedTempHandler>();
            }
            
            _tempHandler.ReceiveTemp(temp, true, false);
            
            tags.AddTag(data);
            tags.AddTag("bubble_column");

            ParseBubbleData();
        }

        void ParseBubbleData()
        {
            if (!tags.IsTaggedAs("bubble_column"))
            {
                return;
            }
            
            // The cases are checked in order and the first matching tag wins, so a tube carrying
            // two sample tags gets the earlier case.
            if (tags.IsTaggedAs("bubble_sucrose"))
            {
                _columnHeight = 0.0f;
                container.startingFluids.Add(new FluidContainer.FluidAndMl { fluidName = "sucrose", fluidMl = 4.0f });
                container.startingFluids.Add(new FluidContainer.FluidAndMl { fluidName = "catalase", fluidMl = 1.0f });
            }
            else if (tags.IsTaggedAs("bubble_water"))
            {
                _columnHeight = 0.0f;
                container.startingFluids.Add(new FluidContainer.FluidAndMl { fluidName = "h2o2", fluidMl = 4.0f });
                container.startingFluids.Add(new FluidContainer.FluidAndMl { fluidName = "water1ml", fluidMl = 1.0f });
            }
            else if (tags.IsTaggedAs("bubble_buffer3"))
            {
                _columnHeight = 17.0f;
                container.startingFluids.Add(new FluidContainer.FluidAndMl { fluidName = "catalase", fluidMl = 1.0f });
                container.startingFluids.Add(new FluidContainer.FluidAndMl { fluidName = "buffer3", fluidMl = 2.0f });
                container.startingFluids.Add(new FluidContainer.FluidAndMl { fluidName = "h2o2", fluidMl = 4.0f });
            }
            else if (tags.IsTaggedAs("bubble_buffer7"))
            {
                _columnHeight = 35.0f;
                container.startingFluids.Add(new FluidContainer.FluidAndMl { fluidName = "catalase", fluidMl = 1.0f });
                container.startingFluids.Add(new FluidContainer.FluidAndMl { fluidName = "buffer7", fluidMl = 2.0f });
                container.startingFluids.Add(new FluidContainer.FluidAndMl { fluidName = "h2o2", fluidMl = 4.0f });
            }
            else if (tags.IsTaggedAs("bubble_buffer11"))
            {
                _columnHeight = 12.0f;
                container.startingFluids.Add(new FluidContainer.FluidAndMl { fluidName = "catalase", fluidMl = 1.0f });
                container.startingFluids.Add(new FluidContainer.FluidAndMl { fluidName = "buffer11", fluidMl = 2.0f });
                container.startingFluids.Add(new FluidContainer.FluidAndMl { fluidName = "h2o2", fluidMl = 4.0f });
            }
            else if (tags.IsTaggedAs("bubble_catalase1"))
            {
                // Only this case depends on temperature: the height is read off tempGraph's curve
                // at the handler's current temperature, and OnTempChanged repeats this later.
                _columnHeight = tempGraph.curve.Evaluate(_tempHandler.GetTemperature());
                container.startingFluids.Add(new FluidContainer.FluidAndMl { fluidName = "h2o2", fluidMl = 4.0f });
                container.startingFluids.Add(new FluidContainer.FluidAndMl { fluidName = "catalase", fluidMl = 1.0f });
            }
            else if (tags.IsTaggedAs("bubble_catalase3"))
            {
                _columnHeight = 40.0f;
                container.startingFluids.Add(new FluidContainer.FluidAndMl { fluidName = "h2o2", fluidMl = 4.0f });
                container.startingFluids.Add(new FluidContainer.FluidAndMl { fluidName = "catalase", fluidMl = 3.0f });
            }
            else
            {
                // Leaving _bubbleDataParsed false makes Update retry next frame, so this error is
                // logged every frame until a sample tag appears.
                Debug.LogError($"{name} does not have any bubble data and cannot be made into a bubble column.");
                return;
            }

            _bubbleDataParsed = true;
            SetBubbleColumn();
        }

        /// <summary>
        /// Runs ParseBubbleData each frame until the bubble data has been parsed once.
        /// </summary>
        void Update()
        {
            if (!_bubbleDataParsed) ParseBubbleData();
        }
        
        private void SetBubbleColumn()
        {
            // Sucrose and water samples set a height of 0, so their particle object is left as it
            // was and is never activated here.
            if (_columnHeight <= 0) return;
            
            var shape = bubbles.shape;
            var emission = bubbles.emission;
            
            // Example: a height of 35 gives a shape Y scale of 35 / 120 ≈ 0.29 and an emission
            // rate of 35 × 15 + 200 = 725 particles per second; a height of 12 gives 0.1 and 380.
            shape.scale = new Vector3(0.15f, (_columnHeight / 120.0f), 0.15f);
            emission.rateOverTime = (_columnHeight * 15.0f) + 200.0f;
            bubbles.gameObject.SetActive(true);
        }

        public string GetTranslationKey()
        {
            return "exp_label_bubble_column_height";
        }

        public string[] GetTranslationParams()
        {
            // Supplies the height for the translation key above, formatted by
            // GetTruncatedDecimalString.
            return new[]{_columnHeight.GetTruncatedDecimalString()};
        }

        public float GetLength()
        {
            return _columnHeight;
        }

        public void OnTempChanged(float temperature)
        {
            // The other samples have fixed heights. The value is re-read from the handler rather
            // than taken from the temperature argument.
            if (!tags.IsTaggedAs("bubble_catalase1"))
            {
                return;
            }
            _columnHeight = tempGraph.curve.Evaluate(_tempHandler.GetTemperature());
            SetBubbleColumn();
        }
    }
}
