// Stand-ins for the host's other libraries: Rewired input (Rewired), TextMeshPro (TMPro),
// Unity UI (UnityEngine.UI, UnityEngine.EventSystems), the kinematic character motor
// (KinematicCharacterController) and Addressables (UnityEngine.AddressableAssets). Plain
// holders; Addressables hands out a blank placeholder for any key, since the game's art is
// missing here.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Rewired
{
    public enum ControllerType { Keyboard, Mouse, Joystick, Custom }

    public class ActionElementMap
    {
        public KeyCode keyCode;
        public int actionId;
    }

    public class ControllerMap
    {
        public bool enabled = true;
        public ControllerType controllerType;
        public int controllerId;
        public readonly List<ActionElementMap> AllMaps = new List<ActionElementMap>();
    }

    public class Player
    {
        public class ControllerHelper
        {
            public class MapHelper
            {
                public readonly List<ControllerMap> maps = new List<ControllerMap>();
                public IEnumerable<ControllerMap> GetAllMaps() { return maps; }
                public IEnumerable<ControllerMap> GetMaps(ControllerType t, int id) { return maps.Where(m => m.controllerType == t && m.controllerId == id); }
            }
            public readonly MapHelper maps = new MapHelper();
        }
        public readonly ControllerHelper controllers = new ControllerHelper();
    }

    public class InputAction
    {
        public int id;
        public string name, descriptiveName;
    }

    public static class ReInput
    {
        public class MappingHelper
        {
            public readonly List<InputAction> actions = new List<InputAction>();
            public InputAction GetAction(int id) { return actions.FirstOrDefault(a => a.id == id); }
        }
        public static readonly MappingHelper mapping = new MappingHelper();
    }
}

namespace TMPro
{
    public class TMP_InputField : MonoBehaviour { }
}

namespace UnityEngine.UI
{
    public class InputField : MonoBehaviour { }
}

namespace UnityEngine.EventSystems
{
    public class EventSystem : MonoBehaviour { public GameObject currentSelectedGameObject; }
}

namespace KinematicCharacterController
{
    public class KinematicCharacterMotor : MonoBehaviour
    {
        /// <summary>
        /// bypassInterpolation is ignored and only the transform moves, where the real motor also
        /// moves its rigidbody.
        /// </summary>
        public void SetPosition(Vector3 p, bool bypassInterpolation = true) { transform.position = p; }
    }
}

namespace UnityEngine.AddressableAssets
{
    public struct AsyncOperationHandle<T>
    {
        readonly T result;
        internal AsyncOperationHandle(T r) { result = r; }
        public T WaitForCompletion() { return result; }
    }

    public static class Addressables
    {
        public static AsyncOperationHandle<T> LoadAssetAsync<T>(object key)
        {
            // Any key gives a blank 64x64 texture named after the key, and any other type gives
            // null, where Addressables loads the asset stored under that key.
            object r = typeof(T) == typeof(Texture2D) ? new Texture2D(64, 64) { name = key.ToString() } : null;
            return new AsyncOperationHandle<T>((T)r);
        }
    }
}
