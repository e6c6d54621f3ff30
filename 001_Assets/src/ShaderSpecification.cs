using UnityEngine;

/// <summary>
/// A shader of the character and zone materials with its variants (transparent, deferred) and
/// the inputs it takes.
/// </summary>
public class ShaderSpecification
{
	internal int m_id;
	internal string m_name;
	internal Shader m_shader;
	internal Shader m_shaderTransparent;
	internal Shader m_deferredShader;
	internal Shader m_deferredShaderTransparent;
	internal bool m_hasPrimary;
	internal bool m_hasMaskPrimary;
	internal bool m_hasDetail;
	internal bool m_hasMaskDetail;
	internal bool m_hasColour;
	internal bool m_hasAlphaCutoff;
}
