// Stand-in for MonoGame's effect compiler (mgfxc), which needs Windows and so cannot run here.
// It packs a hand-written GLSL effect description (.glfx) into the DesktopGL effect .xnb that
// ContentManager.Load<Effect> reads: an XNB container around an MGFX block (version 10, OpenGL
// profile) whose shaders are the GLSL sources as written.
//
// Usage: EffectPacker <effect.glfx> <effect.xnb> [<effect.glfx> <effect.xnb> ...]
//
// A .glfx file is a list of directives (lines starting with '@'); the lines after @code, @vertex
// and @pixel, up to the next such directive, are GLSL. Blank lines and '//' lines elsewhere are
// comments.
//   @param <type> <Name>[<count>] [= <initial floats>]
//       type: float, float2, float3, float4, float4x4, texture2D, textureCube. Every numeric
//       parameter takes whole vec4 slots (a float4x4 four, as the columns of the XNA matrix).
//   @code <name>                       a GLSL snippet that shaders take in with @insert <name>
//   @vertex <name> / @pixel <name>     a shader; it uses each parameter whose name its text
//                                      (comments included) names
//   @attribute <glslName> <usage> <usageIndex>   (vertex shaders) declared as 'attribute vec4'
//   @technique <Name>, then @pass <Name> <vertex shader> <pixel shader>
//   @include <file>                    the lines of another file (path relative to this one)
// In the GLSL a used numeric parameter is a macro: `Name` (a float, vec2, vec3, vec4 or mat4;
// write `position * World` for XNA's row-vector order), or `Name(i)` for an array element. A
// texture parameter is a sampler uniform of its own name. Vertex shaders end with
// SetPosition(clipPosition), which applies MonoGame's posFixup (render-target flip, GL depth).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace Veldetor.EffectPacker
{
	class Param
	{
		public string Name, Type;
		public int Count;
		public float[] Initial;

		public bool IsTexture { get { return Type.StartsWith( "texture" ); } }
		public int Rows { get { return IsTexture ? 0 : Type == "float4x4" ? 4 : 1; } }
		public int Columns { get { return IsTexture ? 0 : Type == "float4x4" ? 4 : Type == "float" ? 1 : Type[5] - '0'; } }
		// 0 scalar, 1 vector, 2 matrix, 3 object
		public byte Class { get { return (byte)( IsTexture ? 3 : Type == "float4x4" ? 2 : Type == "float" ? 0 : 1 ); } }
		// 3 single, 7 texture2D, 9 textureCube
		public byte TypeCode { get { return (byte)( Type == "texture2D" ? 7 : Type == "textureCube" ? 9 : 3 ); } }
	}

	class ShaderSource
	{
		public string Name;
		public bool IsVertex;
		public StringBuilder Text = new StringBuilder();
		public List<(string Name, byte Usage, byte Index)> Attributes = new List<(string, byte, byte)>();
	}

	class Program
	{
		static readonly string[] s_Usages = { "Position", "Color", "TextureCoordinate", "Normal", "Binormal", "Tangent",
			"BlendIndices", "BlendWeight", "Depth", "Fog", "PointSize", "Sample", "TessellateFactor" };

		static int Main( string[] args )
		{
			for( int i = 0; i + 1 < args.Length; i += 2 )
			{
				File.WriteAllBytes( args[i + 1], Pack( args[i] ) );
				Console.WriteLine( args[i] + " -> " + args[i + 1] );
			}
			return 0;
		}

		static byte[] Pack( string path )
		{
			var parameters = new List<Param>();
			var snippets = new Dictionary<string, StringBuilder>();
			var shaders = new List<ShaderSource>();
			var techniques = new List<(string Name, List<(string Name, string Vertex, string Pixel)> Passes)>();
			StringBuilder text = null;

			string[] lines = ReadLines( path ).ToArray();
			for( int n = 0; n < lines.Length; n++ )
			{
				string line = lines[n].Trim();
				if( !line.StartsWith( "@" ) )
				{
					if( text != null )
						text.AppendLine( lines[n] );
					else if( line.Length > 0 && !line.StartsWith( "//" ) )
						throw new Exception( path + ":" + ( n + 1 ) + ": text outside a block" );
					continue;
				}

				string[] w = line.Split( (char[])null, StringSplitOptions.RemoveEmptyEntries );
				switch( w[0] )
				{
					case "@insert":
						text.Append( snippets[w[1]] );
						continue;
					case "@attribute":
						shaders.Last().Attributes.Add( (w[1], (byte)Array.IndexOf( s_Usages, w[2] ), byte.Parse( w[3] )) );
						continue;
					case "@param":
						Match m = Regex.Match( w[2], @"^(\w+)(?:\[(\d+)\])?$" );
						int eq = Array.IndexOf( w, "=" );
						parameters.Add( new Param
						{
							Type = w[1],
							Name = m.Groups[1].Value,
							Count = m.Groups[2].Success ? int.Parse( m.Groups[2].Value ) : 0,
							Initial = eq < 0 ? null : w.Skip( eq + 1 ).Select( float.Parse ).ToArray()
						} );
						text = null;
						break;
					case "@code":
						text = snippets[w[1]] = new StringBuilder();
						break;
					case "@vertex":
					case "@pixel":
						shaders.Add( new ShaderSource { Name = w[1], IsVertex = w[0] == "@vertex" } );
						text = shaders.Last().Text;
						break;
					case "@technique":
						techniques.Add( (w[1], new List<(string, string, string)>()) );
						text = null;
						break;
					case "@pass":
						techniques.Last().Passes.Add( (w[1], w[2], w[3]) );
						text = null;
						break;
					default:
						throw new Exception( path + ":" + ( n + 1 ) + ": unknown directive " + w[0] );
				}
			}

			var mgfx = new MemoryStream();
			var bw = new BinaryWriter( mgfx );
			bw.Write( Encoding.ASCII.GetBytes( "MGFX" ) );
			bw.Write( (byte)10 );
			bw.Write( (byte)0 );
			bw.Write( EffectKey( Path.GetFileName( path ) + string.Join( "\n", lines ) ) );

			// One constant buffer per shader that uses numeric parameters; it becomes the GLSL
			// uniform array the shader's header declares.
			var buffers = new List<(string Name, int Size, List<(int Index, int Offset)> Entries)>();
			var glsl = new List<string>();
			var samplers = new List<List<(byte Type, string Name, int Index)>>();
			var bufferOfShader = new List<int>();
			foreach( ShaderSource shader in shaders )
			{
				string body = shader.Text.ToString();
				string uniform = shader.IsVertex ? "vs_uniforms_vec4" : "ps_uniforms_vec4";
				var header = new StringBuilder();
				var entries = new List<(int, int)>();
				var shaderSamplers = new List<(byte, string, int)>();
				int slot = 0;
				for( int i = 0; i < parameters.Count; i++ )
				{
					Param p = parameters[i];
					if( !Regex.IsMatch( body, @"\b" + p.Name + @"\b" ) )
						continue;
					if( p.IsTexture )
					{
						header.AppendLine( "uniform " + ( p.TypeCode == 9 ? "samplerCube " : "sampler2D " ) + p.Name + ";" );
						shaderSamplers.Add( ((byte)( p.TypeCode == 9 ? 1 : 0 ), p.Name, i) );
						continue;
					}
					entries.Add( (i, slot * 16) );
					int size = p.Rows;
					string at = p.Count > 0 ? "{0}+" + size + "*(i)" : "{0}";
					string element = p.Rows == 4
						? "mat4(" + string.Join( ", ", Enumerable.Range( 0, 4 ).Select( c => uniform + "[" + string.Format( at, slot + c ) + "]" ) ) + ")"
						: uniform + "[" + string.Format( at, slot ) + "]" + new[] { ".x", ".xy", ".xyz", "" }[p.Columns - 1];
					header.AppendLine( "#define " + p.Name + ( p.Count > 0 ? "(i) " : " " ) + element );
					slot += size * Math.Max( 1, p.Count );
				}
				if( slot > 0 )
				{
					header.Insert( 0, "uniform vec4 " + uniform + "[" + slot + "];\n" );
					bufferOfShader.Add( buffers.Count );
					buffers.Add( (uniform, slot * 16, entries) );
				}
				else
				{
					bufferOfShader.Add( -1 );
				}
				if( shader.IsVertex )
				{
					foreach( var a in shader.Attributes )
						header.AppendLine( "attribute vec4 " + a.Name + ";" );
					header.AppendLine( "uniform vec4 posFixup;" );
					header.AppendLine( "void SetPosition(vec4 p) { gl_Position = p; gl_Position.y = gl_Position.y * posFixup.y; " +
						"gl_Position.xy += posFixup.zw * gl_Position.ww; gl_Position.z = gl_Position.z * 2.0 - gl_Position.w; }" );
				}
				glsl.Add( header.ToString() + body );
				samplers.Add( shaderSamplers );
			}

			bw.Write( buffers.Count );
			foreach( var b in buffers )
			{
				bw.Write( b.Name );
				bw.Write( (short)b.Size );
				bw.Write( b.Entries.Count );
				foreach( var e in b.Entries )
				{
					bw.Write( e.Index );
					bw.Write( (ushort)e.Offset );
				}
			}

			bw.Write( shaders.Count );
			for( int s = 0; s < shaders.Count; s++ )
			{
				bw.Write( shaders[s].IsVertex );
				byte[] source = Encoding.ASCII.GetBytes( glsl[s] );
				bw.Write( source.Length );
				bw.Write( source );
				bw.Write( (byte)samplers[s].Count );
				for( int t = 0; t < samplers[s].Count; t++ )
				{
					bw.Write( samplers[s][t].Type );
					bw.Write( (byte)t );		// texture slot
					bw.Write( (byte)t );		// sampler slot
					bw.Write( false );			// no sampler state of its own
					bw.Write( samplers[s][t].Name );
					bw.Write( (byte)samplers[s][t].Index );
				}
				bw.Write( (byte)( bufferOfShader[s] < 0 ? 0 : 1 ) );
				if( bufferOfShader[s] >= 0 )
					bw.Write( (byte)bufferOfShader[s] );
				bw.Write( (byte)shaders[s].Attributes.Count );
				foreach( var a in shaders[s].Attributes )
				{
					bw.Write( a.Name );
					bw.Write( a.Usage );
					bw.Write( a.Index );
					bw.Write( (short)0 );
				}
			}

			bw.Write( parameters.Count );
			foreach( Param p in parameters )
			{
				WriteParameter( bw, p, p.Name, p.Count );
			}

			bw.Write( techniques.Count );
			foreach( var t in techniques )
			{
				bw.Write( t.Name );
				bw.Write( 0 );
				bw.Write( t.Passes.Count );
				foreach( var pass in t.Passes )
				{
					bw.Write( pass.Name );
					bw.Write( 0 );
					bw.Write( shaders.FindIndex( s => s.Name == pass.Vertex ) );
					bw.Write( shaders.FindIndex( s => s.Name == pass.Pixel ) );
					bw.Write( false );
					bw.Write( false );
					bw.Write( false );
				}
			}
			bw.Write( Encoding.ASCII.GetBytes( "MGFX" ) );
			bw.Flush();

			return Xnb( mgfx.ToArray() );
		}

		static IEnumerable<string> ReadLines( string path )
		{
			foreach( string line in File.ReadAllLines( path ) )
			{
				if( line.Trim().StartsWith( "@include " ) )
				{
					foreach( string included in ReadLines( Path.Combine( Path.GetDirectoryName( path ), line.Trim().Substring( 9 ).Trim() ) ) )
						yield return included;
				}
				else
				{
					yield return line;
				}
			}
		}

		/// <summary>
		/// An array is written as its elements (same class, type and size, no name); a numeric
		/// parameter without elements is followed by its initial values.
		/// </summary>
		static void WriteParameter( BinaryWriter bw, Param p, string name, int count )
		{
			bw.Write( p.Class );
			bw.Write( p.TypeCode );
			bw.Write( name );
			bw.Write( "" );		// semantic
			bw.Write( 0 );		// annotations
			bw.Write( (byte)p.Rows );
			bw.Write( (byte)p.Columns );
			bw.Write( count );
			for( int i = 0; i < count; i++ )
				WriteParameter( bw, p, "", 0 );
			bw.Write( 0 );		// struct members
			if( count == 0 && !p.IsTexture )
			{
				for( int i = 0; i < p.Rows * p.Columns; i++ )
					bw.Write( p.Initial != null && i < p.Initial.Length ? p.Initial[i] : 0.0f );
			}
		}

		static byte[] Xnb( byte[] mgfx )
		{
			var content = new MemoryStream();
			var bw = new BinaryWriter( content );
			bw.Write7BitEncodedInt( 1 );
			bw.Write( "Microsoft.Xna.Framework.Content.EffectReader" );
			bw.Write( 0 );
			bw.Write7BitEncodedInt( 0 );
			bw.Write7BitEncodedInt( 1 );
			bw.Write( mgfx.Length );
			bw.Write( mgfx );
			bw.Flush();

			var file = new MemoryStream();
			var fw = new BinaryWriter( file );
			fw.Write( Encoding.ASCII.GetBytes( "XNBd" ) );
			fw.Write( (byte)5 );
			fw.Write( (byte)0 );
			fw.Write( 10 + (int)content.Length );
			fw.Write( content.ToArray() );
			fw.Flush();
			return file.ToArray();
		}

		/// <summary>
		/// FNV-1a of the effect's name and text: the device caches effects by this key.
		/// </summary>
		static int EffectKey( string s )
		{
			uint hash = 2166136261;
			foreach( char c in s )
				hash = ( hash ^ c ) * 16777619;
			return (int)hash;
		}
	}
}
