/*
 * Timeline marker whose id names a jump target; lookups compare ids by exact string match.
 */
using UnityEngine;
using UnityEngine.Timeline;

namespace Regret.Core.Timeline.Markers
{
    public class PositionMarker : Marker
    {
        public string id;
    }
}
