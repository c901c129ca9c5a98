/*
 * Makes the materials of loaded objects look their shaders up again by name with Shader.Find,
 * covering renderers, the skybox, UI Images and both TextMeshPro component types. It also
 * re-renders reflection probes and refreshes environment lighting after a skybox reload. Names
 * that Shader.Find cannot resolve are logged per material, and the pass carries on with the
 * remaining objects.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.SceneManagement;

public class ReApplyShaders : MonoBehaviour
{
    Shader newSkyboxShader;

    public void ReloadButOnlyIfEditor()
    {
    }

    public void ReloadAllShaders()
    {
        // Recompile materials on renderers
        foreach (var renderer in FindObjectsByType<Renderer>(FindObjectsInactive.Include, FindObjectsSortMode.None))
        {
            // sharedMaterials are material assets, so a reassigned shader affects every renderer
            // that shares the material, not only this one.
            foreach (var mat in renderer.sharedMaterials)
            {
                if (mat != null && mat.shader != null)
                {
                    string shaderName = mat.shader.name;
                    // The name was captured first, so the warning below can still report it after
                    // mat.shader has been reassigned.
                    mat.shader = Shader.Find(shaderName); // Force reload
                    if (mat.shader == null)
                    {
                        Debug.LogWarning("Shader not found: " + shaderName);
                    }
                }
            }
        }

        // Recompile skybox shader
        Material skyboxMat = RenderSettings.skybox;
        if (skyboxMat != null && skyboxMat.shader != null)
        {
            string skyboxShaderName = skyboxMat.shader.name;
            skyboxMat.shader = Shader.Find(skyboxShaderName);
            if (skyboxMat.shader == null)
            {
                Debug.LogError("Failed to recompile skybox shader: " + skyboxShaderName);
            }
            else
            {
                // Runs only when the skybox shader resolved, so the environment lighting is
                // recomputed from the reloaded skybox.
                DynamicGI.UpdateEnvironment(); // forces environment map refresh
            }
        }
        // This search and the Image search below do not use FindObjectsInactive.Include, so
        // inactive probes and images are skipped, unlike in the renderer and text passes.
        foreach (var probe in FindObjectsByType<ReflectionProbe>(FindObjectsSortMode.None))
        {
            probe.RenderProbe();
        }

        // UI Images
        foreach (var ui in FindObjectsByType<Image>(FindObjectsSortMode.None))
        {
            // Image.material returns the graphic's default material when none is assigned, so this
            // can change the shader of that shared default.
            if (ui.material != null && ui.material.shader != null)
            {
                string shaderName = ui.material.shader.name;
                ui.material.shader = Shader.Find(shaderName);
                if (ui.material.shader == null)
                {
                    Debug.LogError("Failed to recompile shader: " + shaderName);
                }
            }
        }


        // For TextMeshPro components
        foreach (var textMesh in FindObjectsByType<TextMeshPro>(FindObjectsInactive.Include, FindObjectsSortMode.None))
        {
            Material mat = textMesh.material;
            if (mat != null && mat.shader != null)
            {
                string shaderName = mat.shader.name;
                mat.shader = Shader.Find(shaderName);
                if (mat.shader == null)
                {
                    Debug.LogError("Failed to recompile shader for TextMeshPro: " + shaderName);
                }
            }
        }

        // For TextMeshPro UI components
        foreach (var textMeshPro in FindObjectsByType<TextMeshProUGUI>(FindObjectsInactive.Include, FindObjectsSortMode.None))
        {
            // TextMeshProUGUI uses 'materialForRendering' to access the material being rendered on the UI element
            Material mat = textMeshPro.materialForRendering;
            if (mat != null && mat.shader != null)
            {
                string shaderName = mat.shader.name;
                mat.shader = Shader.Find(shaderName);
                if (mat.shader == null)
                {
                    Debug.LogError("Failed to recompile shader for TextMeshProUGUI: " + shaderName);
                }
            }
        }

        // Logged at the end of every call, even when some shaders did not resolve above.
        Debug.Log("successfully reapplied");
    }
}
