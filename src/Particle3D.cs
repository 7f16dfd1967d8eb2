/*
 * Holds one textured quad particle along with the shared per-type settings that drive it.
 * addParticleType appends a type's settings to parallel static lists and returns its index.
 * resetParticle starts a particle of that type at a position, and each update call then moves it,
 * scales it and fades it, clearing active once its alpha would reach zero. A particle's six
 * vertices are rewritten in place each time, ready for the caller to draw.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.Storage;


namespace AvatarGrandPrix2
{
	#region Particle3D
	public class Particle3D
	{
		#region Structures
		/// <summary>
		/// Field order and sizes must match particleVertexDeclaration: a 12-byte position at 0, an
		/// 8-byte texture coordinate at 12, a 4-byte colour at 20 and a 12-byte centre at 24,
		/// giving 36 bytes per vertex.
		/// </summary>
		public struct ParticleVertexDeclaration
		{
			public Vector3 position;
			public Vector2 textureCoordinates;
			public Color colour;
			public Vector3 centrePosition;
		}

		#endregion

		#region Variables
		/// <summary>
		/// The centre goes in a second Position element with usage index 1, so every corner also
		/// carries the particle's centre.
		/// </summary>
		public static readonly VertexDeclaration particleVertexDeclaration = new VertexDeclaration(new VertexElement[]{
			new VertexElement(0, VertexElementFormat.Vector3, VertexElementUsage.Position, 0),
			new VertexElement(3 * 4, VertexElementFormat.Vector2, VertexElementUsage.TextureCoordinate, 0),
			new VertexElement(3 * 4 + 2 * 4, VertexElementFormat.Color, VertexElementUsage.Color, 0),
			new VertexElement(3 * 4 + 2 * 4 + 4, VertexElementFormat.Vector3, VertexElementUsage.Position, 1)});

		/// <summary>
		/// Two triangles cover a 2×2 square in the xy plane around the origin:
		/// (-1,-1),(-1,1),(1,-1) and (-1,1),(1,1),(1,-1). The texture coordinates below pair with
		/// these corners one to one.
		/// </summary>
		private static readonly Vector3[] fixedVertexPositions = new Vector3[]{new Vector3(-1,-1,0), new Vector3(-1,1,0),
			new Vector3(1,-1,0), new Vector3(-1,1,0), new Vector3(1,1,0), new Vector3(1,-1,0)};

		private static readonly Vector2[] fixedTextureCoordinates = new Vector2[]{new Vector2(0,0), new Vector2(0,1),
			new Vector2(1,0), new Vector2(0,1), new Vector2(1,1), new Vector2(1,0)};

		/// <summary>
		/// Parallel lists indexed by particle type; each addParticleType call appends one entry to
		/// every list, so all of them keep the same length.
		/// </summary>
		private static List<float> startingScale = new List<float>(), scaleMultiplier = new List<float>();
		private static List<float> startingAlpha = new List<float>(), alphaChange = new List<float>();
		private static List<Vector3> positionChange = new List<Vector3>(), randomPositionChange = new List<Vector3>();
		private static List<float> textureScale = new List<float>();
		private static List<Vector2[]> textureCoordinates = new List<Vector2[]>();

		public bool active;
		public int particleIndex, type;

		public ParticleVertexDeclaration[] vertices = new ParticleVertexDeclaration[fixedVertexPositions.Length];

		private float alpha, scale, positionChangeScale;
		private Vector3 particleMovement;

		#endregion

		#region Initialisation
		public Particle3D()
		{
			// Later code changes only the alpha of this colour, so the white RGB set here stays.
			for (int i = 0; i < vertices.Length; i++)
			{
				vertices[i].colour = Color.White;
			}
		}
		#endregion

		#region Particle types
		public static int addParticleType(float startingScale, float scaleMultiplier, float startingAlpha, float alphaChange,
				Vector3 positionChange, Vector3 randomPositionChange, float textureScale, Vector2[] textureCoordinates)
		{
			Particle3D.startingScale.Add(startingScale); Particle3D.scaleMultiplier.Add(scaleMultiplier);
			Particle3D.startingAlpha.Add(startingAlpha); Particle3D.alphaChange.Add(alphaChange);
			Particle3D.positionChange.Add(positionChange); Particle3D.randomPositionChange.Add(randomPositionChange);
			Particle3D.textureScale.Add(textureScale); Particle3D.textureCoordinates.Add(textureCoordinates);

			// The new type's index, which is 0 for the first type added.
			return Particle3D.startingScale.Count - 1;
		}
		#endregion

		#region Resetting and updating
		public void resetParticle(int particleType, Vector3 position, float scale, Vector3 movement)
		{
			this.active = true;
			this.type = particleType;

			this.scale = startingScale[type] * scale;
			this.positionChangeScale = 1;
			// Each axis gets a random offset in [-r, r) from the type's randomPositionChange; for
			// example, r = 0.5 gives NextDouble() − 0.5. The summed vector is added to the centre
			// on every update.
			this.particleMovement = movement + positionChange[type] + new Vector3((float)(UsefulStuff.random.NextDouble() * randomPositionChange[type].X * 2)
				- randomPositionChange[type].X,
				(float)(UsefulStuff.random.NextDouble() * randomPositionChange[type].Y * 2) - randomPositionChange[type].Y,
				(float)(UsefulStuff.random.NextDouble() * randomPositionChange[type].Z * 2) - randomPositionChange[type].Z);

			this.alpha = startingAlpha[particleType];

			// One of the type's texture offsets is picked at random, so particles of one type may
			// show different regions of the texture.
			Vector2 textureCoordinateOffset = textureCoordinates[particleType][UsefulStuff.random.Next(textureCoordinates[particleType].Length)];

			for (int i = 0; i < vertices.Length; i++)
			{
				vertices[i].position = fixedVertexPositions[i] * this.scale + position;
				vertices[i].colour.A = (byte)(this.alpha * 255);
				// Each corner's coordinate is the unit square scaled by textureScale plus that
				// offset. For example, a scale of 0.5 with offset (0.5, 0) covers u 0.5–1 and v
				// 0–0.5.
				vertices[i].textureCoordinates = fixedTextureCoordinates[i] * textureScale[type] + textureCoordinateOffset;
				vertices[i].centrePosition = position;
			}
		}

		public void update()
		{
			// The check looks one step ahead, so the particle is switched off before its alpha
			// would reach zero or below rather than being written at that alpha.
			if (alpha + alphaChange[type] <= 0)											//exit
			{
				active = false;
				return;
			}

			// Scale changes geometrically: a multiplier of 1.05 makes the particle about 1.63
			// times bigger after 10 updates.
			scale *= scaleMultiplier[type];
			positionChangeScale *= scaleMultiplier[type];
			alpha += alphaChange[type];

			// The centre moves by the same particleMovement on every update, and texture
			// coordinates keep the values set in resetParticle.
			Vector3 particlePosition = vertices[0].centrePosition + particleMovement;
			for (int i = 0; i < vertices.Length; i++)
			{
				vertices[i].centrePosition = particlePosition;
				vertices[i].position = fixedVertexPositions[i] * scale + particlePosition;
				vertices[i].colour.A = (byte)(alpha * 255);
			}
		}
		#endregion
	}
	#endregion
}
