/*
 * Keeps one shared registry of scene lights, split into directional and non-directional lists by
 * each light's IsDirectional flag. It can also draw a small sphere at every non-directional
 * light's position. Callers reach it through GetInstance, add or remove lights, and read the lists
 * back when rendering.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
namespace XnInSightFramework
{
	public class LightManager
	{

		protected List<Light> directionalLights;
		protected List<Light> nonDirectionalLights;

		protected SortedList<int, Light > ndSortedLights;

		protected static LightManager instance;
		
		Entity LightBall;

		/// <summary>
		/// Creates the single instance on the first call and returns that same instance afterwards;
		/// the protected constructor leaves this as the only way to get one.
		/// </summary>
		public static LightManager GetInstance()
		{
			if(instance == null)
			{
				instance = new LightManager();
			}
			return instance;
		}
		
		// I'm going to be starting with eight directional lights, and up to thirty two spotlights at a time.
		// change these if we need to
		protected int maxDirectionalLights = 8;
		protected int maxNonDirectionalLights = 32;


		public List<Light> DirectionalLights
		{
			get{return directionalLights;}
		}

		public List<Light> NonDirectionalLights
		{
			get{return nonDirectionalLights;}
		}

		public int MaxDirectionalLights
		{
			get{return maxDirectionalLights;}
			set{maxDirectionalLights = value;}
		}

		public int MaxNonDirectionalLights
		{
			get{return maxNonDirectionalLights;}
			set{maxNonDirectionalLights = value;}
		}

		protected LightManager ()
		{
			directionalLights = new List<Light>();
			nonDirectionalLights = new List<Light>();
		}

		/// <summary>
		/// The Contains check keeps a light from being listed twice, so adding the same light again
		/// does nothing.
		/// </summary>
		public void addLight(Light newOne)
		{
			if(newOne.IsDirectional)
			{
				if(!directionalLights.Contains(newOne))
				{
					directionalLights.Add(newOne);
				}
			}
			else
			{
				if(!nonDirectionalLights.Contains(newOne))
				{
					nonDirectionalLights.Add(newOne);
				}
			}
		}


		/// <summary>
		/// The light is looked up in the list that matches its current IsDirectional value, so a
		/// light whose flag changed after adding stays in the other list.
		/// </summary>
		public void removeLight(Light toRemove)
		{
			if(toRemove.IsDirectional)
			{
				if(directionalLights.Contains(toRemove))
				{
					directionalLights.Remove(toRemove);
				}
			}
			else
			{
				if(nonDirectionalLights.Contains(toRemove))
				{
					nonDirectionalLights.Remove(toRemove);
				}
			}
		}

		public List<Light> GetNonDirectionalLightsToDraw(Vector3 position, float optionalRadius)
		{
			return nonDirectionalLights;
		}
		
		public void Clear()
		{
			directionalLights.Clear();
			nonDirectionalLights.Clear();
		}
		
		public void DrawPointLight(AbstractCamera cam, float size)
		{
			// The sphere entity is built on the first call and reused on later calls.
			if(LightBall == null)
			{
				LightBall = new Entity();
				LightBall.Initialise();
				LightBall.Model = XnInSightGame.GetInstance().EmbeddedContent.Load<Microsoft.Xna.Framework.Graphics.Model>("sphere");
				LightBall.LoadContent(null);
				LightBall.Material = new Material(new Vector4(0, 0, 0, 1), new Vector4(1), new Vector4(1), 20);
			}

			// Scale is set once before the loop, and each pass overwrites only the material and
			// the position.
			LightBall.WorldMatrix = Matrix.CreateScale(size);
			Material tempMat;
			foreach(Light l in nonDirectionalLights)
			{
				tempMat = LightBall.Material;
				// Puts the light's color in the ambient slot so each sphere shows its own light's
				// tint.
				tempMat.AmbientColor = l.LightColor.ToVector4();
				LightBall.Shader.SetMaterialToUse(tempMat);
				LightBall.Position = l.LightPosition;
				LightBall.Draw(cam);
			}
		}
	}
}
