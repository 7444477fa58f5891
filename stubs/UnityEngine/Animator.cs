// Stand-in for Unity's UnityEngine.Animator: holds its parameters and the state last played; with no controller assets it animates nothing.
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace UnityEngine
{
    public class Animator : Behaviour
    {
        readonly Dictionary<int, AnimatorControllerParameter> values = new Dictionary<int, AnimatorControllerParameter>();
        int stateHash;

        public RuntimeAnimatorController runtimeAnimatorController { get; set; }

        public bool applyRootMotion { get; set; }

        public float speed { get; set; } = 1f;

        public bool fireEvents { get; set; } = true;

        // The parameters given a value so far.
        public AnimatorControllerParameter[] parameters => values.Values.ToArray();

        // The CRC-32 of the name, the id Unity gives a state or parameter name.
        public static int StringToHash(string name)
        {
            uint crc = 0xFFFFFFFF;
            foreach (byte b in Encoding.UTF8.GetBytes(name ?? ""))
            {
                crc ^= b;
                for (int i = 0; i < 8; i++)
                    crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320 : crc >> 1;
            }
            return (int)~crc;
        }

        public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity)
        {
            Play(StringToHash(stateName), layer, normalizedTime);
        }

        public void Play(int stateNameHash, int layer = -1, float normalizedTime = float.NegativeInfinity)
        {
            stateHash = stateNameHash;
        }

        // Ends the playback of recorded frames: there is no recorder here, so nothing plays back.
        public void StopPlayback()
        {
        }

        // The state last played; with no clips it has no length.
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            return new AnimatorStateInfo(layerIndex == 0 ? stateHash : 0);
        }

        // The clips playing: none, as there are no controller assets.
        public AnimatorClipInfo[] GetCurrentAnimatorClipInfo(int layerIndex)
        {
            return new AnimatorClipInfo[0];
        }

        // No transition runs, so its info is empty.
        public AnimatorTransitionInfo GetAnimatorTransitionInfo(int layerIndex)
        {
            return new AnimatorTransitionInfo();
        }

        // The base layer weighs 1; there are no other layers.
        public float GetLayerWeight(int layerIndex)
        {
            return layerIndex == 0 ? 1f : 0f;
        }

        public void SetTrigger(string name) => Set(name, AnimatorControllerParameterType.Trigger).defaultBool = true;

        public void SetTrigger(int id) => Set(id, AnimatorControllerParameterType.Trigger).defaultBool = true;

        public void ResetTrigger(string name) => Set(name, AnimatorControllerParameterType.Trigger).defaultBool = false;

        public void ResetTrigger(int id) => Set(id, AnimatorControllerParameterType.Trigger).defaultBool = false;

        public void SetBool(string name, bool value) => Set(name, AnimatorControllerParameterType.Bool).defaultBool = value;

        public void SetBool(int id, bool value) => Set(id, AnimatorControllerParameterType.Bool).defaultBool = value;

        public bool GetBool(string name) => Get(StringToHash(name))?.defaultBool ?? false;

        public bool GetBool(int id) => Get(id)?.defaultBool ?? false;

        public void SetFloat(string name, float value) => Set(name, AnimatorControllerParameterType.Float).defaultFloat = value;

        public void SetFloat(int id, float value) => Set(id, AnimatorControllerParameterType.Float).defaultFloat = value;

        public float GetFloat(string name) => Get(StringToHash(name))?.defaultFloat ?? 0f;

        public float GetFloat(int id) => Get(id)?.defaultFloat ?? 0f;

        public void SetInteger(string name, int value) => Set(name, AnimatorControllerParameterType.Int).defaultInt = value;

        public void SetInteger(int id, int value) => Set(id, AnimatorControllerParameterType.Int).defaultInt = value;

        AnimatorControllerParameter Get(int id)
        {
            values.TryGetValue(id, out AnimatorControllerParameter parameter);
            return parameter;
        }

        AnimatorControllerParameter Set(string name, AnimatorControllerParameterType type)
        {
            AnimatorControllerParameter parameter = Set(StringToHash(name), type);
            parameter.name = name;
            return parameter;
        }

        AnimatorControllerParameter Set(int id, AnimatorControllerParameterType type)
        {
            AnimatorControllerParameter parameter = Get(id);
            if (parameter == null) values[id] = parameter = new AnimatorControllerParameter();
            parameter.type = type;
            return parameter;
        }
    }
}
