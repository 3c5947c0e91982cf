/*
 * Caches one material per shader name, creating each on first request and handing all of them to
 * GraphicsUtils.Destroy on Dispose.
 */
using System;
using System.Collections.Generic;

namespace UnityEngine.PostProcessing
{
    public sealed class MaterialFactory : IDisposable
    {
        Dictionary<string, Material> m_Materials;

        public MaterialFactory()
        {
            m_Materials = new Dictionary<string, Material>();
        }

        public Material Get(string shaderName)
        {
            Material material;

            if (!m_Materials.TryGetValue(shaderName, out material))
            {
                var shader = Shader.Find(shaderName);

                // A missing shader throws before anything is cached, so a later call with the same
                // name tries the lookup again.
                if (shader == null)
                    throw new ArgumentException(string.Format("Shader not found ({0})", shaderName));

                // The name uses the text after the last slash, so "Hidden/Post FX/Bloom" gives
                // "PostFX - Bloom"; with no slash, LastIndexOf returns -1 and the whole name is
                // used.
                material = new Material(shader)
                {
                    name = string.Format("PostFX - {0}", shaderName.Substring(shaderName.LastIndexOf("/") + 1)),
                    hideFlags = HideFlags.DontSave
                };

                m_Materials.Add(shaderName, material);
            }

            return material;
        }

#region IDisposable

        public void Dispose()
        {
            foreach (var kvp in m_Materials)
                GraphicsUtils.Destroy(kvp.Value);

            // Clearing means a later Get builds new materials instead of returning destroyed ones.
            m_Materials.Clear();
        }

#endregion
    }
}
