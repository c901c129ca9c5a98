/*
 * Keeps one instance, which registers byte serializers for Color and several game types with
 * SafeTypeRegistration in its Awake. Later copies destroy their own GameObject before reaching the
 * registration calls, so only the first instance registers. Color is packed and unpacked by two
 * local functions as four 32-bit floats.
 */
using System;
using ExitGames.Client.Photon;
using Pelvotia;
using Photon.Voice.PUN.UtilityScripts;
using UnityEngine;
using BrabeMex.Data_Providers;
using BrabeMex.Misc;
using BrabeMex.QuizSystem;
using CreatorSpace;
using Photon.Pun;

/// <summary>
/// make sure this is on a DDOL in the first scene for PUN clients to reference
/// </summary>
public class VXRLCustomPhotonSerializers : MonoBehaviour
{
    public static VXRLCustomPhotonSerializers Instance;

    private void Awake()
    {
        // A second copy removes itself so the registrations are not repeated.
        if (Instance)
        {
            Destroy(gameObject);
            return;
        }

        Instance = this;

        RegisterColor();
        
        SafeTypeRegistration.Register(typeof(GraphAsset), GraphAsset.Serialize, GraphAsset.Deserialize);
        SafeTypeRegistration.Register(typeof(NANDButton), NANDButton.Serialize, NANDButton.Deserialize);
        SafeTypeRegistration.Register(typeof(PlotData), PlotData.Serialize, PlotData.Deserialize);
        SafeTypeRegistration.Register(typeof(Quiz), Quiz.Serialize, Quiz.Deserialize);
        SafeTypeRegistration.Register(typeof(QuizManager.QuestionState), QuizManager.QuestionState.Serialize,
            QuizManager.QuestionState.Deserialize);
        SafeTypeRegistration.Register(typeof(AdoptionMagicToken),
            AdoptionMagicToken.Serialize, AdoptionMagicToken.Deserialize);

        SafeTypeRegistration.Register(typeof(WireIntMap), WireIntMap.Serialize, WireIntMap.Deserialize);
    }

    private void RegisterColor()
    {
        // Packs r, g, b and a as BitConverter floats, 4 bytes each in the machine's byte order:
        // bytes 0–3 are red, 4–7 green, 8–11 blue and 12–15 alpha, 16 bytes in all.
        byte[] SerializeColor(object colorIn)
        {
            Color color = (Color)colorIn;
            byte[] r = BitConverter.GetBytes(color.r);
            byte[] g = BitConverter.GetBytes(color.g);
            byte[] b = BitConverter.GetBytes(color.b);
            byte[] a = BitConverter.GetBytes(color.a);

            byte[] bytes = new byte[r.Length + g.Length + b.Length + a.Length];
            Array.Copy(r, 0, bytes, 0, r.Length);
            Array.Copy(g, 0, bytes, r.Length, g.Length);
            Array.Copy(b, 0, bytes, r.Length + g.Length, b.Length);
            Array.Copy(a, 0, bytes, r.Length + g.Length + b.Length, a.Length);

            return bytes;
        }

        // Reads the same 16-byte layout. An array shorter than 16 bytes makes Array.Copy throw.
        object DeserializeColor(byte[] bytes)
        {
            byte[] r = new byte[4];
            byte[] g = new byte[4];
            byte[] b = new byte[4];
            byte[] a = new byte[4];

            Array.Copy(bytes, 0, r, 0, r.Length);
            Array.Copy(bytes, r.Length, g, 0, g.Length);
            Array.Copy(bytes, r.Length + g.Length, b, 0, b.Length);
            Array.Copy(bytes, r.Length + g.Length + b.Length, a, 0, a.Length);

            float rf = BitConverter.ToSingle(r, 0);
            float gf = BitConverter.ToSingle(g, 0);
            float bf = BitConverter.ToSingle(b, 0);
            float af = BitConverter.ToSingle(a, 0);

            return new Color(rf, gf, bf, af);
        }

        // The two local functions become the serialize and deserialize callbacks for Color.
        SafeTypeRegistration.Register(typeof(Color), SerializeColor, DeserializeColor);
    }
}
