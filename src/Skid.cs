/*
 * Draws tyre skid marks as translucent black quads joined into strips. addVertices links each new
 * pair of points for a skid index to the pair stored last time, writing two triangles into a ring
 * of vertices. Update breaks the strip for any index that was not fed since the previous Update,
 * so gaps in skidding leave gaps in the marks. Draw uploads the whole vertex array to one of two
 * alternating buffers and draws it for each active camera. On a qualifying lap the array is split
 * into four rings, one per camera; otherwise every camera shares one ring.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.Storage;


namespace AvatarGrandPrix2
{
	public class Skid : DrawableGameComponent
	{
		#region Variables
		/// <summary>
		/// 10000 triangles need 30000 vertices; during qualifying, each of four cameras gets a
		/// 7500-vertex slice holding 2500 triangles.
		/// </summary>
		private const int maxSkidPrimitives = 10000;
		private static readonly Color skidColour = Color.Black;
		/// <summary>
		/// A Y of 9999 marks a skid index as having no previous point, because addVertices only
		/// joins to stored points whose Y is below 5000.
		/// </summary>
		private static readonly Vector3 offScreenVector = new Vector3(0, 9999, 0);

		private static bool useBuffer1 = true;
		private static bool[] skidUsedLastFrame = new bool[32];
		/// <summary>
		/// Two entries per skid index (32 indices): the previous vertex1 at index*2 and the
		/// previous vertex2 at index*2+1.
		/// </summary>
		private static Vector3[] lastSkidPosition = new Vector3[64];
		private static int[] nextIndexSeparateCameras = new int[4], totalPrimitivesSeparateCameras = new int[4];
		private Game game;
		private static VertexPositionColor[] skidVertices;
		private static DynamicVertexBuffer skidVertexBuffer1, skidVertexBuffer2;
		private static short[] skidPrimitives;
		private static BasicEffect effect;
		private static int nextIndex, totalPrimitives;
		#endregion

		#region Initialisation
		public Skid(Game game)
			: base(game)
		{
			this.game = game;
			skidVertices = new VertexPositionColor[maxSkidPrimitives * 3];
			skidPrimitives = new short[maxSkidPrimitives * 3];
			
			effect = new BasicEffect(game.GraphicsDevice);
			// With vertex colours off, the marks take the effect's black DiffuseColor at 0.3 alpha
			// rather than the colour stored in each vertex.
			effect.VertexColorEnabled = false;
			effect.World = Matrix.Identity;
			effect.Alpha = 0.3f;
			effect.TextureEnabled = false;
			effect.DiffuseColor = Vector3.Zero;
			effect.LightingEnabled = false;
			effect.DirectionalLight0.Enabled = false;
			effect.DirectionalLight1.Enabled = false;
			effect.DirectionalLight2.Enabled = false;

			reset();

			skidVertexBuffer1 = new DynamicVertexBuffer(game.GraphicsDevice, VertexPositionColor.VertexDeclaration, maxSkidPrimitives * 3, BufferUsage.WriteOnly);
			skidVertexBuffer2 = new DynamicVertexBuffer(game.GraphicsDevice, VertexPositionColor.VertexDeclaration, maxSkidPrimitives * 3, BufferUsage.WriteOnly);
			Game1.loadProgress = 0.5072f;
		}

		/// <summary>
		/// Old vertices stay in the array but are no longer drawn once the counts are zero, and
		/// every skid index is left with no previous point.
		/// </summary>
		public static void reset()
		{
			nextIndex = 0;
			for (int i = 0; i < nextIndexSeparateCameras.Length; i++) nextIndexSeparateCameras[i] = 0;
			for (int i = 0; i < totalPrimitivesSeparateCameras.Length; i++) totalPrimitivesSeparateCameras[i] = 0;
			totalPrimitives = 0;
			for (int i = 0; i < lastSkidPosition.Length; i++) lastSkidPosition[i] = offScreenVector;
			for (int i = 0; i < skidUsedLastFrame.Length; i++) skidUsedLastFrame[i] = false;
		}

		public static void addVertices(Vector3 vertex1, Vector3 vertex2, int lastSkidIndex, int camera)
		{
			// The first call after a break only stores the points, because a quad needs both the
			// previous pair and the current pair.
			if (lastSkidPosition[lastSkidIndex * 2].Y < 5000)
			{
				Vector3 lastVertex1 = lastSkidPosition[lastSkidIndex * 2], lastVertex2 = lastSkidPosition[lastSkidIndex * 2 + 1];
				// In qualifying, each camera writes inside its own slice starting at camera ×
				// 7500; camera 2, for example, starts at vertex 15000.
				int index = Race.qualifyingLap ? (camera * 7500 + nextIndexSeparateCameras[camera]) : nextIndex;
				// The triangles (new1, new2, old1) and (new2, old2, old1) fill the quad between
				// the old edge and the new edge.
				skidVertices[index++] = new VertexPositionColor(new Vector3(vertex1.X, vertex1.Y, vertex1.Z), skidColour);
				skidVertices[index++] = new VertexPositionColor(new Vector3(vertex2.X, vertex2.Y, vertex2.Z), skidColour);
				skidVertices[index++] = new VertexPositionColor(new Vector3(lastVertex1.X, lastVertex1.Y, lastVertex1.Z), skidColour);
				skidVertices[index++] = new VertexPositionColor(new Vector3(vertex2.X, vertex2.Y, vertex2.Z), skidColour);
				skidVertices[index++] = new VertexPositionColor(new Vector3(lastVertex2.X, lastVertex2.Y, lastVertex2.Z), skidColour);
				skidVertices[index++] = new VertexPositionColor(new Vector3(lastVertex1.X, lastVertex1.Y, lastVertex1.Z), skidColour);

				if (Race.qualifyingLap)
				{
					nextIndexSeparateCameras[camera] += 6;
					// 7500 and 30000 are both multiples of 6, so the index lands exactly on the
					// end before it wraps. Once a ring is full, the count stays at its maximum and
					// the oldest quads are overwritten in place.
					if (nextIndexSeparateCameras[camera] == 7500) nextIndexSeparateCameras[camera] = 0;
					totalPrimitivesSeparateCameras[camera] = (int)MathHelper.Clamp(totalPrimitivesSeparateCameras[camera] + 2, 0,
						maxSkidPrimitives / 4);
				}
				else
				{
					nextIndex += 6;
					if (nextIndex == maxSkidPrimitives * 3) nextIndex = 0;
					// Before the first wrap, the count matches what has been written: after 100
					// quads nextIndex is 600 and totalPrimitives is 200, so drawing from vertex 0
					// covers exactly those quads.
					totalPrimitives = (int)MathHelper.Clamp(totalPrimitives + 2, 0, maxSkidPrimitives);
				}
			}

			lastSkidPosition[lastSkidIndex * 2] = vertex1; lastSkidPosition[lastSkidIndex * 2 + 1] = vertex2;
			skidUsedLastFrame[lastSkidIndex] = true;
		}
		#endregion
		
		public override void Update(GameTime gameTime)
		{
			for (int i = 0; i < skidUsedLastFrame.Length; i++)
			{
				// Only the index*2 slot is reset, because that is the only slot addVertices tests.
				if (!skidUsedLastFrame[i]) lastSkidPosition[i * 2] = offScreenVector;
				skidUsedLastFrame[i] = false;
			}
		}

		#region Drawing
		public override void Draw(GameTime gameTime)
		{
			// Nothing is drawn outside the game (except while the intro plays), when no marks
			// exist, or on any pass other than Final3D.
			if ((!Intro.playingIntro && Game1.gameState != Game1.GameState.InGame) || (!Race.qualifyingLap && totalPrimitives == 0) || 
				(Race.qualifyingLap && totalPrimitivesSeparateCameras[0] == 0 && totalPrimitivesSeparateCameras[1] == 0 &&
				totalPrimitivesSeparateCameras[2] == 0 && totalPrimitivesSeparateCameras[3] == 0) || Game1.drawPass != Game1.DrawPasses.Final3D)
			{
				base.Draw(gameTime);
				return;
			}

			effect.Projection = Camera.getProjection(Camera.ProjectionMode.Normal, Race.mirrorMode);
			
			// The full 30000-vertex array is uploaded on every draw, into the buffer that was not
			// set for the previous draw.
			if (useBuffer1)
			{
				skidVertexBuffer1.SetData(skidVertices); game.GraphicsDevice.SetVertexBuffer(skidVertexBuffer1);
			}
			else
			{
				skidVertexBuffer2.SetData(skidVertices); game.GraphicsDevice.SetVertexBuffer(skidVertexBuffer2);
			}
			useBuffer1 = !useBuffer1;

			for (int k = 0; k < Camera.activeCameras; k++)
			{
				// In qualifying, a camera with no marks of its own is skipped.
				if (Race.qualifyingLap && totalPrimitivesSeparateCameras[k] == 0)
					continue;

				game.GraphicsDevice.Viewport = Camera.getViewport(k);
				effect.View = Game1.cameras[k].view;

				for (int i = 0; i < effect.CurrentTechnique.Passes.Count; i++)
				{
					effect.CurrentTechnique.Passes[i].Apply();

					// In qualifying, only camera k's slice is drawn; otherwise every camera draws
					// the shared ring from vertex 0.
					if (Race.qualifyingLap) game.GraphicsDevice.DrawPrimitives(PrimitiveType.TriangleList, k * 7500, totalPrimitivesSeparateCameras[k]);
					else game.GraphicsDevice.DrawPrimitives(PrimitiveType.TriangleList, 0, totalPrimitives);
				}
			}
			// The vertex buffer is unbound once all cameras have been drawn.
			game.GraphicsDevice.SetVertexBuffer(null);

			base.Draw(gameTime);
		}
		#endregion
	}
}
