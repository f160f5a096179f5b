using UnityEngine;

namespace Enemy
{
    /// <summary>
    /// Adds no behaviour of its own; Start and Update only forward to BaseUnit's.
    /// </summary>
    public class Grunt : BaseUnit
    {
        // Use this for initialization
        void Start()
        {
            base.Start();
        }

        // Update is called once per frame
        void Update()
        {
            base.Update();
        }
    }
}
