using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The shader specifications of shader_specifications.txt. Each line is
/// "id,shader,transparent shader,deferred shader,deferred transparent shader,flags" where the
/// flags are Y/N for primary texture, primary mask, detail texture, detail mask, colour and
/// alpha cutoff. An empty variant name means the plain shader.
/// </summary>
internal class ShaderManager
{
	private const string SPECIFICATIONS_FILE = "shader_specifications.txt";

	private readonly List<ShaderSpecification> m_specifications = new List<ShaderSpecification>();

	internal ShaderManager()
	{
		List<string[]> lines = ResourceLocator.LoadCommaSeparatedLines(SPECIFICATIONS_FILE);
		if (lines == null)
		{
			CUtilities.logDebug("no shader specifications");
			return;
		}
		foreach (string[] fields in lines)
		{
			if (fields.Length < 11)
			{
				continue;
			}
			ShaderSpecification spec = new ShaderSpecification();
			spec.m_id = int.Parse(fields[0]);
			spec.m_name = fields[1];
			spec.m_shader = Shader.Find(fields[1]);
			spec.m_shaderTransparent = FindVariant(fields[2], spec.m_shader);
			spec.m_deferredShader = FindVariant(fields[3], spec.m_shader);
			spec.m_deferredShaderTransparent = FindVariant(fields[4], spec.m_shaderTransparent);
			spec.m_hasPrimary = fields[5] == "Y";
			spec.m_hasMaskPrimary = fields[6] == "Y";
			spec.m_hasDetail = fields[7] == "Y";
			spec.m_hasMaskDetail = fields[8] == "Y";
			spec.m_hasColour = fields[9] == "Y";
			spec.m_hasAlphaCutoff = fields[10] == "Y";
			m_specifications.Add(spec);
		}
	}

	private static Shader FindVariant(string name, Shader fallback)
	{
		if (string.IsNullOrEmpty(name))
		{
			return fallback;
		}
		return Shader.Find(name);
	}

	internal ShaderSpecification getShaderSpec(int id)
	{
		for (int i = 0; i < m_specifications.Count; i++)
		{
			if (m_specifications[i].m_id == id)
			{
				return m_specifications[i];
			}
		}
		return null;
	}

	internal ShaderSpecification FindShader(string name)
	{
		for (int i = 0; i < m_specifications.Count; i++)
		{
			if (m_specifications[i].m_name == name)
			{
				return m_specifications[i];
			}
		}
		return null;
	}

	/// <summary>
	/// The specification a material's shader belongs to, whichever of its variants it is.
	/// </summary>
	internal ShaderSpecification FindShader(Shader shader)
	{
		if (shader == null)
		{
			return null;
		}
		for (int i = 0; i < m_specifications.Count; i++)
		{
			ShaderSpecification spec = m_specifications[i];
			if (spec.m_shader == shader || spec.m_shaderTransparent == shader || spec.m_deferredShader == shader || spec.m_deferredShaderTransparent == shader)
			{
				return spec;
			}
		}
		return FindShader(shader.name);
	}
}
