using UnityEngine;

namespace Norsavo
{
    public class SpinScript : MonoBehaviour
    {


        public Vector3 rotness;

        // Start is called before the first frame update
        void Start()
        {

        }

        // Update is called once per frame
        void Update()
        {

            // rotness is in degrees per second about each local axis.
            transform.Rotate(rotness * Time.deltaTime);

        }
    }
}
