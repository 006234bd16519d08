// Stand-in for ProBuilder 2.x (ProCore): the global pb_Object component that holds an editable ProBuilder mesh.
// The game only looks for its presence on objects.
using UnityEngine;

public class pb_Object : MonoBehaviour
{
}
