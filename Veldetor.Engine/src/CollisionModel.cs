/*
 * Builds a list of collision shapes from either a binary content stream or an XML file. Each shape
 * is created by reflection from a type name, and its properties are then assigned through
 * Utils.ProcessObjectProperty. Both loaders clear the list first, so a second load replaces the
 * shapes instead of adding to them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using Microsoft.Xna.Framework.Content;

namespace Veldetor.Engine
{
    public class CollisionModel
    {

        public CollisionModel()
        {
            m_CollisionShapes = new List<CollisionShape> ();
        }

        public void Clear()
        {
            m_CollisionShapes.Clear ();
        }

        public void ReadData(ContentReader input)
        {
            Clear ();

            // The binary layout is a shape count. For each shape it holds a type name and a
            // property count, then three strings per property: name, type name and value.
            int shapeCount = input.ReadInt32 ();
            for ( int i = 0 ; i < shapeCount ; i++ )
            {
                string typeName = input.ReadString ();
                Type type = Type.GetType ( typeName );
                // A type name that Type.GetType cannot resolve yields null, and CreateInstance
                // then throws, which ends the whole load.
                CollisionShape shape = (CollisionShape)System.Activator.CreateInstance ( type );

                int propertyCount = input.ReadInt32 ();
                for ( int j = 0 ; j < propertyCount ; j++ )
                {
                    // All three strings are read even when the property is skipped, which keeps
                    // the stream aligned for the next entry.
                    string propName = input.ReadString ();
                    string propTypeName = input.ReadString ();
                    string propValue = input.ReadString ();

                    var propInfo = shape.GetType ().GetProperty ( propName );
                    if ( propInfo != null )
                    {
                        Type propType = Utils.GetTypeFromString ( propTypeName );
                        // The value is applied only when the stored type name resolves to exactly
                        // the property's declared type; mismatches and unknown properties are
                        // ignored silently.
                        if ( propType != null && propType == propInfo.PropertyType )
                        {
                            Utils.ProcessObjectProperty ( shape , propName , propValue );
                        }
                    }                     
                }

                m_CollisionShapes.Add ( shape );
            }
        }

        /// <summary>
        /// Every start element except the root, at any depth, is a shape. Its class is
        /// "Veldetor.Engine." plus the element name, resolved case-insensitively. Each attribute
        /// sets the property of the same name. The method always returns true.
        /// </summary>
        public bool ReadFromXml(string filename)
        {
            Clear ();

            using XmlReader xmlReader = XmlReader.Create( filename );
            while ( xmlReader.Read () )
            {
                if ( xmlReader.IsStartElement () && string.Compare(xmlReader.Name, "VeldetorCollisionModel", StringComparison.OrdinalIgnoreCase ) != 0 )
                {
                    string strClassName = "Veldetor.Engine." + xmlReader.Name;
                    // An unknown name gives null here rather than an exception, so the failure
                    // surfaces at CreateInstance below.
                    Type classType = Type.GetType ( strClassName , false , true );

                    CollisionShape shape = (CollisionShape)System.Activator.CreateInstance ( classType );

                    while ( xmlReader.MoveToNextAttribute() )
                    {
                        // Attribute names may be dotted paths, which ProcessObjectProperty follows
                        // through nested properties.
                        Utils.ProcessObjectProperty ( shape , xmlReader.Name , xmlReader.Value );
                    }

                    m_CollisionShapes.Add ( shape );
                }
            }

            xmlReader.Close ();
            return true;
        }

         public List<CollisionShape> CollisionShapes 
        { 
            get
            {
                return m_CollisionShapes;
            }
        }

        protected List<CollisionShape> m_CollisionShapes;
    }
}
