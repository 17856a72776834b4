using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Ixtevel.Yellow
{
    /// <summary>
    /// Holds the enemy markers of a scene as its children.
    /// </summary>
    public class EnemyPositions : MonoBehaviour
    {
        public IEnumerable<Vector3> LoadEnemyPositionsRandomOrder()
        {
            return transform.Cast<Transform>().Select(it => it.position).OrderBy(it => Guid.NewGuid()).ToArray();
        }
    }
}
