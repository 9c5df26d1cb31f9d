/*
 * Collects debug line and text requests during a frame and draws them in Render. Render draws
 * lines first, then text anchored in 3D, then screen text, and can call Flush to start the next
 * batch. Line requests are written by index into a list that is kept from frame to frame. A dirty
 * flag is raised only when an entry differs from the previous frame's, so an unchanged set of
 * lines is drawn again without rebuilding the vertex array. Arrows, axes, circles, spheres and
 * boxes are all broken into segments through DrawDebugLine. Lines go through the engine's default
 * unlit shader, and text goes through a lazily created SpriteBatch with the engine's default font.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Veldetor.Engine
{
    public class DebugDrawer
    {
        /// <summary>
        /// Per-frame cap of 32768 lines. The vertex array holds two vertices per line, so 65536
        /// vertices are allocated once, up front.
        /// </summary>
        protected const int m_MaxNumOfLines = 0x8000;
        /// <summary>
        /// Survives Flush, because only m_NumOfLines is reset. Entries at or beyond the count keep
        /// the previous frame's lines so that new requests can be compared with them.
        /// </summary>
        private List<Line> m_Lines = new List<Line>();
        private int m_NumOfLines = 0;
        /// <summary>
        /// Set whenever a slot receives a line that differs from what it held; cleared only after
        /// UpdateVertexBuffer copies the lines into m_LineVertices.
        /// </summary>
        private bool m_bBuildVertexBuffer = false;
        private VertexPositionColor[] m_LineVertices = new VertexPositionColor[m_MaxNumOfLines * 2];
        /// <summary>
        /// Number of lines currently written into m_LineVertices. RenderLines rebuilds whenever
        /// this differs from m_NumOfLines.
        /// </summary>
        private int m_NumOfPrimitives = 0;

        private SpriteBatch m_SpriteBatch = null;
        private List<Text> m_Texts = new List<Text>();

        private List<Text3D> m_Texts3D = new List<Text3D>();

        public void DrawDebugLine(Vector3 startPoint, Color startColor, Vector3 endPoint, Color endColor)
        {
            // Requests past the cap are dropped with a console warning and are not queued for a
            // later frame.
            if (m_NumOfLines >= m_MaxNumOfLines)
            {
                Console.WriteLine("WARNING: Too many lines requested in LineDrawer3D. Max lines = " + m_MaxNumOfLines);
                return;
            }

            Line newLine = new Line(startPoint, startColor, endPoint, endColor);

            // If the list already reaches this index, the slot holds last frame's line at the same
            // position, and only a differing line marks the array dirty. Example: the same 10
            // lines requested in the same order each frame leave the flag false, and RenderLines
            // skips the rebuild because the count also matches.
            if (m_Lines.Count > m_NumOfLines)
            {
                if (m_Lines[m_NumOfLines] != newLine)
                {
                    m_Lines[m_NumOfLines] = newLine;
                    m_bBuildVertexBuffer = true;
                }
            }
            else
            {
                // First use of this index, so the list grows by one and the vertex array must be
                // rebuilt.
                m_Lines.Add(newLine);
                m_bBuildVertexBuffer = true;
            }

            ++m_NumOfLines;
        }

        public void DrawDebugLine(Vector3 startPoint, Vector3 endPoint, Color color)
        {
            DrawDebugLine(startPoint, color, endPoint, color);
        }

        /// <summary>
        /// Three axis lines of length fSize from the transform's origin: Forward is red, Right is
        /// green and Up is blue. Any scale in the matrix lengthens them.
        /// </summary>
        public void DrawDebugCoordSys(Matrix transform, float fSize)
        {
            DrawDebugLine(transform.Translation, transform.Translation + transform.Forward * fSize, Color.Red);
            DrawDebugLine(transform.Translation, transform.Translation + transform.Right * fSize, Color.Green);
            DrawDebugLine(transform.Translation, transform.Translation + transform.Up * fSize, Color.Blue);
        }

        /// <summary>
        /// A shaft along Forward plus four barbs at the tip. Each barb goes back 0.2·fSize along
        /// Forward and 0.1·fSize along ±Right or ±Up. Example: with fSize 10, the tip is 10 ahead
        /// and each barb ends 8 ahead and 1 to the side.
        /// </summary>
        public void DrawDebugArrow(Matrix transform, float fSize, Color color)
        {
            Vector3 end = transform.Translation + transform.Forward * fSize;
            DrawDebugLine(transform.Translation, end, color);

            DrawDebugLine(end, end - transform.Right * fSize * 0.1f - transform.Forward * fSize * 0.2f, color);
            DrawDebugLine(end, end + transform.Right * fSize * 0.1f - transform.Forward * fSize * 0.2f, color);
            DrawDebugLine(end, end - transform.Up * fSize * 0.1f - transform.Forward * fSize * 0.2f, color);
            DrawDebugLine(end, end + transform.Up * fSize * 0.1f - transform.Forward * fSize * 0.2f, color);
        }

        /// <summary>
        /// Places vertexCount points by rotating right·radius about axis in steps of
        /// 2π/vertexCount. The modulo then links the last point back to the first, giving
        /// vertexCount segments. right must be perpendicular to axis to trace a true circle.
        /// Example: with vertexCount 4, the angles are 0, π/2, π and 3π/2. A vertexCount of 0 draws
        /// nothing because neither loop runs.
        /// </summary>
        public void DrawDebugCircle(Vector3 center, float radius, Vector3 axis, Vector3 right, int vertexCount, Color color)
        {
            Vector3[] vertices = new Vector3[vertexCount];
            float fStep = (float)Math.PI * 2.0f / vertexCount;
            for (int i = 0; i < vertexCount; ++i)
            {
                float angle = i * fStep;

                Quaternion rotation = Quaternion.CreateFromAxisAngle(axis, angle);
                vertices[i] = center + Vector3.Transform(right * radius, rotation);
            }

            for (int i = 0; i < vertexCount; ++i)
            {
                DrawDebugLine(vertices[i], vertices[(i + 1) % vertexCount], color);
            }
        }

        /// <summary>
        /// Three great circles about Up, Forward and Right, for 3·vertexCount lines in all.
        /// </summary>
        public void DrawDebugSphere(Vector3 center, float radius, int vertexCount, Color color)
        {
            DrawDebugCircle(center, radius, Vector3.Up, Vector3.Right, vertexCount, color);
            DrawDebugCircle(center, radius, Vector3.Forward, Vector3.Right, vertexCount, color);
            DrawDebugCircle(center, radius, Vector3.Right, Vector3.Forward, vertexCount, color);
        }

        /// <summary>
        /// Twelve edges: 0–3 form one face loop, 4–7 the opposite face loop, and the last four join
        /// each corner i to corner i+4. This relies on GetCorners listing the two faces in matching
        /// order.
        /// </summary>
        public void DrawDebugBox(BoundingBox box, Color color)
        {
            Vector3[] corners = new Vector3[8];
            box.GetCorners(corners);
            DrawDebugLine(corners[0], corners[1], color);
            DrawDebugLine(corners[1], corners[2], color);
            DrawDebugLine(corners[2], corners[3], color);
            DrawDebugLine(corners[3], corners[0], color);
            DrawDebugLine(corners[0], corners[4], color);
            DrawDebugLine(corners[4], corners[5], color);
            DrawDebugLine(corners[5], corners[6], color);
            DrawDebugLine(corners[6], corners[7], color);
            DrawDebugLine(corners[7], corners[4], color);
            DrawDebugLine(corners[1], corners[5], color);
            DrawDebugLine(corners[2], corners[6], color);
            DrawDebugLine(corners[3], corners[7], color);
        }

        /// <summary>
        /// extent is the full size on each axis. Multiplying it component-wise by a unit axis and
        /// 0.5 keeps only that axis's half size. Example: extent (2,4,6) gives right (1,0,0),
        /// upward (0,2,0) and backward (0,0,-3), since Forward is -Z. Corners 0–3 are the lower
        /// face and 4–7 the upper face, matching the edge list.
        /// </summary>
        public void DrawDebugBox(Vector3 center, Vector3 extent, Color color)
        {
            Vector3[] corners = new Vector3[8];
            Vector3 backward = Vector3.Forward * extent * 0.5f;
            Vector3 right = Vector3.Right * extent * 0.5f;
            Vector3 upward = Vector3.Up * extent * 0.5f;
            corners[0] = center - backward - right - upward;
            corners[1] = center - backward + right - upward;
            corners[2] = center + backward + right - upward;
            corners[3] = center + backward - right - upward;
            corners[4] = center - backward - right + upward;
            corners[5] = center - backward + right + upward;
            corners[6] = center + backward + right + upward;
            corners[7] = center + backward - right + upward;
            DrawDebugLine(corners[0], corners[1], color);
            DrawDebugLine(corners[1], corners[2], color);
            DrawDebugLine(corners[2], corners[3], color);
            DrawDebugLine(corners[3], corners[0], color);
            DrawDebugLine(corners[0], corners[4], color);
            DrawDebugLine(corners[4], corners[5], color);
            DrawDebugLine(corners[5], corners[6], color);
            DrawDebugLine(corners[6], corners[7], color);
            DrawDebugLine(corners[7], corners[4], color);
            DrawDebugLine(corners[1], corners[5], color);
            DrawDebugLine(corners[2], corners[6], color);
            DrawDebugLine(corners[3], corners[7], color);
        }

        /// <summary>
        /// Same corner and edge layout, but the half sizes run along the matrix's own axes from its
        /// translation: len along Forward, width along Right and height along Up. Any scale in the
        /// matrix scales the box too.
        /// </summary>
        public void DrawDebugBox(Matrix worldMatrix, float width, float height, float len, Color color)
        {
            Vector3[] corners = new Vector3[8];
            Vector3 backward = worldMatrix.Forward * len * 0.5f;
            Vector3 right = worldMatrix.Right * width * 0.5f;
            Vector3 upward = worldMatrix.Up * height * 0.5f;

            Vector3 center = worldMatrix.Translation;
            corners[0] = center - backward - right - upward;
            corners[1] = center - backward + right - upward;
            corners[2] = center + backward + right - upward;
            corners[3] = center + backward - right - upward;
            corners[4] = center - backward - right + upward;
            corners[5] = center - backward + right + upward;
            corners[6] = center + backward + right + upward;
            corners[7] = center + backward - right + upward;

            DrawDebugLine(corners[0], corners[1], color);
            DrawDebugLine(corners[1], corners[2], color);
            DrawDebugLine(corners[2], corners[3], color);
            DrawDebugLine(corners[3], corners[0], color);
            DrawDebugLine(corners[0], corners[4], color);
            DrawDebugLine(corners[4], corners[5], color);
            DrawDebugLine(corners[5], corners[6], color);
            DrawDebugLine(corners[6], corners[7], color);
            DrawDebugLine(corners[7], corners[4], color);
            DrawDebugLine(corners[1], corners[5], color);
            DrawDebugLine(corners[2], corners[6], color);
            DrawDebugLine(corners[3], corners[7], color);
        }

        /// <summary>
        /// When centered, x moves left by half the measured width and y moves up by the full
        /// height, so the text sits centered just above the point. Example: a string measuring
        /// 40×12 requested at (100,50) is drawn at (80,38).
        /// </summary>
        public void DrawDebugText(int x, int y, string text, Color color, bool bCentered)
        {
            Text newText = new Text();

            newText.X = x;
            newText.Y = y;

            if(bCentered)
            {
                Vector2 size = Engine.Instance.DefaultFont.MeasureString(text);
                newText.X -= (int)(size.X * 0.5f);
                newText.Y -= (int)size.Y;
            }

            newText.Color = color;
            newText.Str = text;

            m_Texts.Add(newText);
        }

        public void DrawDebugText3D(Vector3 center, string text, Color color)
        {
            DrawDebugText3D(center, Vector2.Zero, text, color);
        }

        /// <summary>
        /// Offset is in screen pixels and is added after projection. It is reduced by half the text
        /// width and the full text height, so the text centers horizontally just above the
        /// projected point.
        /// </summary>
        public void DrawDebugText3D(Vector3 center, Vector2 offset, string text, Color color)
        {
            Text3D newText = new Text3D();

            newText.Location = center;
            newText.Color = color;
            newText.Str = text;
            newText.Offset = offset;

            Vector2 size = Engine.Instance.DefaultFont.MeasureString(text);
            newText.Offset.X -= (int)(size.X * 0.5f);
            newText.Offset.Y -= (int)(size.Y);

            m_Texts3D.Add(newText);
        }

        /// <summary>
        /// Text is drawn after lines so it lands on top. Without bFlush the same requests remain,
        /// and the next frame's requests are added after them.
        /// </summary>
        public void Render(bool bFlush)
        {

            RenderLines();
            RenderTexts3D();
            RenderTexts();

            if (bFlush)
            {
                Flush();
            }
        }

        /// <summary>
        /// Resets only the line count, so next frame's requests are compared against these lines.
        /// The text lists are cleared outright because they are rebuilt from requests every frame.
        /// </summary>
        public void Flush()
        {
            m_NumOfLines = 0;
            m_Texts.Clear();
            m_Texts3D.Clear();
        }

        private void RenderLines()
        {
            // Rebuilds on any changed line or a count change. Example: last frame had 12 lines and
            // this frame's first 10 are identical. The flag stays false, but 10 ≠ 12, so the array
            // is rebuilt with 10.
            if (m_bBuildVertexBuffer || m_NumOfPrimitives != m_NumOfLines)
            {
                UpdateVertexBuffer();
            }

            if (m_NumOfPrimitives > 0)
            {
                DefaultUnlitShader shader = Engine.Instance.DefaultUnlitShader;
                shader.Technique = "VertexColor";
                shader.WorldViewProj = Engine.Instance.WorldViewProjectionMatrix;
                // Pass 0 of the VertexColor technique, so each vertex's own color is drawn.
                shader.BeginPass(shader.Effect.CurrentTechnique.Passes[0]);
                // A LineList primitive uses two consecutive vertices, matching the two-per-line
                // layout written by UpdateVertexBuffer.
                Engine.Instance.Device.DrawUserPrimitives(
                    PrimitiveType.LineList,
                    m_LineVertices,
                    0,
                    m_NumOfPrimitives
                    );
                shader.EndPass();
            }
        }

        private void RenderTexts()
        {
            if (m_Texts.Count > 0)
            {
                if (m_SpriteBatch == null)
                {
                    m_SpriteBatch = new SpriteBatch(Engine.Instance.Device);
                }

                m_SpriteBatch.Begin(SpriteSortMode.Immediate, BlendState.AlphaBlend);
                foreach (Text text in m_Texts)
                {
                    // A black copy offset one pixel down and right is drawn first as a drop shadow
                    // beneath the colored text.
                    m_SpriteBatch.DrawString(Engine.Instance.DefaultFont, text.Str, new Vector2(text.X + 1, text.Y + 1), Color.Black);
                    m_SpriteBatch.DrawString(Engine.Instance.DefaultFont, text.Str, new Vector2(text.X, text.Y), text.Color);
                }
                m_SpriteBatch.End();
            }
        }

        private void RenderTexts3D()
        {
            if (m_Texts3D.Count > 0)
            {
                Viewport viewport = Engine.Instance.Device.Viewport;
                Matrix projectionMatrix = Engine.Instance.ProjectionMatrix;
                Matrix viewMatrix = Engine.Instance.ViewMatrix;

                if (m_SpriteBatch == null)
                {
                    m_SpriteBatch = new SpriteBatch(Engine.Instance.Device);
                }

                m_SpriteBatch.Begin(SpriteSortMode.Immediate, BlendState.AlphaBlend);
                foreach (Text3D text in m_Texts3D)
                {
                    // Identity world matrix: Location is taken as a world-space position.
                    Vector3 screenSpace = viewport.Project(text.Location, projectionMatrix, viewMatrix, Matrix.Identity);
                    // Projected depth above 1 lies beyond the far plane, so that text is skipped.
                    if (screenSpace.Z <= 1f)
                    {
                        screenSpace.X += text.Offset.X;
                        screenSpace.Y += text.Offset.Y;

                        m_SpriteBatch.DrawString(Engine.Instance.DefaultFont, text.Str, new Vector2(screenSpace.X + 1, screenSpace.Y + 1), Color.Black);
                        m_SpriteBatch.DrawString(Engine.Instance.DefaultFont, text.Str, new Vector2(screenSpace.X, screenSpace.Y), text.Color);
                    }
                }
                m_SpriteBatch.End();
            }
        }

        protected void UpdateVertexBuffer()
        {
            // With no lines requested, the primitive count drops to 0 so RenderLines draws
            // nothing.
            if (m_NumOfLines == 0 || m_Lines.Count < m_NumOfLines)
            {
                m_NumOfPrimitives = 0;
                return;
            }


            for (int i = 0; i < m_NumOfLines; ++i)
            {
                Line p = m_Lines[i];
                m_LineVertices[i * 2] = new VertexPositionColor(p.startPoint, p.startColor);
                m_LineVertices[i * 2 + 1] = new VertexPositionColor(p.endPoint, p.endColor);
            }
            // The array now matches the requests, so the next frame skips the rebuild unless a
            // line or the count changes.
            m_NumOfPrimitives = m_NumOfLines;
            m_bBuildVertexBuffer = false;
        }

        struct Line
        {
            public Vector3 startPoint;
            public Vector3 endPoint;
            public Color startColor;
            public Color endColor;

            public Line(Vector3 setStartPoint, Color setStartColor, Vector3 setEndPoint, Color setEndColor)
            {
                startPoint = setStartPoint;
                startColor = setStartColor;
                endPoint = setEndPoint;
                endColor = setEndColor;
            }

            /// <summary>
            /// Exact comparison of both endpoints and both colors. DrawDebugLine uses the !=
            /// operator to decide whether a slot changed.
            /// </summary>
            public static bool operator ==(Line a, Line b)
            {
                return (a.startPoint == b.startPoint && a.endPoint == b.endPoint
                && a.startColor == b.startColor && a.endColor == b.endColor);
            }

            public static bool operator !=(Line a, Line b)
            {
                return (a.startPoint != b.startPoint || a.endPoint != b.endPoint
                || a.startColor != b.startColor || a.endColor != b.endColor);
            }

            public override bool Equals(object a)
            {
                return a is Line && (Line)a == this;
            }

            public override int GetHashCode()
            {
                return 0;
            }
        }

        /// <summary>
        /// Screen position in pixels, already shifted when centering was requested.
        /// </summary>
        struct Text
        {
            public int X;
            public int Y;
            public string Str;
            public Color Color;
        }
        /// <summary>
        /// World-space anchor plus a pixel offset that already includes the centering shift.
        /// </summary>
        struct Text3D
        {
            public Vector2 Offset;
            public Vector3 Location;
            public string Str;
            public Color Color;
        }
    }
}
