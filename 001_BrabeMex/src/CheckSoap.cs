/*
 * Marks a wash point as soaped or rinsed when an object named WashCloth enters its trigger. It
 * copies the cloth's WashClothTrigger.hasSoap into its own flag, swaps the material and plays the
 * rub sound. WashCheck polls that flag through GetSoapBool, and a point named Eyes also raises
 * onTriggerEyesWashed.
 */
using System;
using UnityEngine;

public class CheckSoap : MonoBehaviour
{
    [SerializeField] private bool hasSoap;
    [SerializeField] private AudioSource rubWashCloth;
    public MeshRenderer meshRenderer;
    public Material cleanMaterial;
    public Material washedMaterial; 
    public Material uncleanMaterial;

    public event EventHandler onTriggerEyesWashed;

    // Start is called before the first frame update
    void Start()
    {
        hasSoap = false;
        meshRenderer = GetComponent<MeshRenderer>();
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    public void SetActive(){
        gameObject.SetActive(true);
    }

    public void SetInActive(){
        gameObject.SetActive(false);
    }

    public void SetHasSoap()
    {
        hasSoap = true;
    }

    public void SetNoSoap()
    {
        hasSoap = false;
    }

    public bool GetSoapBool()
    {
        return hasSoap;
    }

    private void OnTriggerEnter(Collider other)
    {
        // A soapy cloth sets the flag and shows cleanMaterial, while a cloth without soap clears
        // it and shows washedMaterial, so rubbing with a plain cloth rinses the point. These two
        // checks exclude each other, but the Eyes check below runs in either case.
        if(other.name == "WashCloth" && other.gameObject.GetComponent<WashClothTrigger>().hasSoap)
        {
            hasSoap = true;
            rubWashCloth.Play();
            meshRenderer.material = cleanMaterial;
        }

        if(other.name == "WashCloth" && !other.gameObject.GetComponent<WashClothTrigger>().hasSoap)
        {
            hasSoap = false;
            rubWashCloth.Play();
            meshRenderer.material = washedMaterial;
        }

        if(other.name == "WashCloth" && this.name == "Eyes")
        {
            onTriggerEyesWashed?.Invoke(this, EventArgs.Empty);
        }
    }
}
