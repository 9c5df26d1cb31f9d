using System;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Veldetor.Engine;

namespace Veldetor.Example
{
    using Engine = Veldetor.Engine.Engine;

    /// <summary>
    /// Starts the engine the way a game does: once the GraphicsDevice exists it builds a world with
    /// a few lit cubes, a view over the window and one local player with a fly camera and a HUD,
    /// then runs the engine's frame every Update/Draw.
    /// </summary>
    public class ExampleGame : Game
    {
        protected GraphicsDeviceManager m_Graphics;
        protected Engine m_Engine;
        protected bool m_bMultithread;

        /// <param name="bMultithread">run the engine's game update on its own thread</param>
        public ExampleGame( bool bMultithread )
        {
            m_bMultithread = bMultithread;

            m_Graphics = new GraphicsDeviceManager( this );
            m_Graphics.PreferredBackBufferWidth = 1280;
            m_Graphics.PreferredBackBufferHeight = 720;

            // The engine content is copied to Content next to the built assembly.
            Content.RootDirectory = Path.Combine( AppContext.BaseDirectory, "Content" );
            Window.Title = "Veldetor Engine example";
        }

        protected override void LoadContent( )
        {
            m_Engine = new Engine( this, Content, m_bMultithread );

            LocalPlayer player = new LocalPlayer( PlayerIndex.One );
            m_Engine.LocalPlayers.Add( player );

            World world = m_Engine.CreateWorld( );
            world.AmbientLight = new Color( 30, 30, 40 );

            View view = m_Engine.CreateView( GraphicsDevice.Viewport.Bounds );
            view.World = world;
            player.SetView( view );

            // The controller needs its player before it enters the world, where it opens the HUD.
            ExamplePlayerController controller = new ExamplePlayerController( );
            player.SetPlayerController( controller );
            controller.SetLocation( new Vector3( 0.0f, 2.5f, 8.0f ) );
            controller.SetRotation( Quaternion.CreateFromAxisAngle( Vector3.Right, -0.25f ) );
            world.AddActor( controller );

            // Sun from the upper left, shining down its forward axis.
            DirectionalLightActor sun = new DirectionalLightActor( );
            sun.DirectionalLightComponent.Color = new Color( 255, 240, 215 );
            sun.DirectionalLightComponent.Multiplier = 0.5f;
            sun.SetRotation( Quaternion.CreateFromYawPitchRoll( 0.6f, -0.9f, 0.0f ) );
            world.AddActor( sun );

            // Orange point light between the cubes.
            PointLightActor lamp = new PointLightActor( );
            lamp.PointLightComponent.Color = new Color( 255, 120, 30 );
            lamp.PointLightComponent.Radius = 6.0f;
            lamp.PointLightComponent.Multiplier = 1.2f;
            lamp.SetLocation( new Vector3( 1.2f, 1.0f, 1.5f ) );
            world.AddActor( lamp );

            // Floor and three cubes, all of the one shipped mesh.
            AddCube( world, new Vector3( 0.0f, -10.5f, 0.0f ), 0.0f, 20.0f );
            AddCube( world, new Vector3( -2.5f, 0.0f, 0.0f ), 0.0f, 1.0f );
            AddCube( world, new Vector3( 0.0f, 0.0f, 0.5f ), MathHelper.PiOver4, 1.0f );
            AddCube( world, new Vector3( 3.0f, 0.5f, -1.0f ), 0.3f, 2.0f );

            base.LoadContent( );
        }

        protected void AddCube( World world, Vector3 location, float fYaw, float fScale )
        {
            StaticMeshActor cube = new StaticMeshActor( );
            cube.StaticMeshComponent.StaticMeshName = new Name( "cube" );
            cube.StaticMeshComponent.Scale = fScale;
            cube.SetLocation( location );
            cube.SetRotation( Quaternion.CreateFromAxisAngle( Vector3.Up, fYaw ) );
            world.AddActor( cube );
        }

        protected override void Update( GameTime gameTime )
        {
            m_Engine.MainThreadUpdate( (float)gameTime.ElapsedGameTime.TotalSeconds );

            if (m_Engine.KeyboardState.IsKeyDown( Keys.Escape ))
            {
                Exit( );
            }

            base.Update( gameTime );
        }

        /// <summary>
        /// One engine frame: Tick renders the scene (into bloom's target), base.Draw lets bloom
        /// composite it to the back buffer, Synchronize draws the UI on top and closes the frame.
        /// </summary>
        protected override void Draw( GameTime gameTime )
        {
            float fDeltaTime = (float)gameTime.ElapsedGameTime.TotalSeconds;

            m_Engine.Tick( fDeltaTime, fDeltaTime );
            base.Draw( gameTime );
            m_Engine.Synchronize( );
        }

        protected override void OnExiting( object sender, ExitingEventArgs args )
        {
            m_Engine.Shutdown( );
            base.OnExiting( sender, args );
        }
    }
}
