/*
 * Builds an actor with one box volume component, created in CreateComponents, added to the actor
 * and kept for the BoxVolumeComponent property.
 */
using System.Runtime;
using Microsoft.Xna.Framework;

using Veldetor.Engine;

namespace Veldetor.Gameplay
{
    public class TriggerActor : Actor
    {
        protected BoxVolumeComponent m_VolumeComponent;


        public BoxVolumeComponent BoxVolumeComponent { get { return m_VolumeComponent; } }



        protected override void CreateComponents()
        {
            m_VolumeComponent = new BoxVolumeComponent();

            AddComponent(m_VolumeComponent);
        }
    } // endclass TriggerActor
} // endns Veldetor.Gameplay
