/*
 * Groups DirectorLerp objects into sets defined in the inspector, where every controller in a set
 * shares one time value. A subclass singleton calls SetControllerDefinitionTime with a list index
 * to write the same time into every controller of that set. AddControllerToDefinition registers a
 * controller under a set's string ID at runtime, skipping duplicates.
 */
using System.Collections.Generic;
using UnityEngine;

public class DirectorControllerManager<T> : Singleton<T> where T : Singleton<T>
{
    [System.Serializable]
    private class ControllersDefinition 
    {
        [SerializeField]
        string id = string.Empty;

        public string ID { get { return id; } }

        [SerializeField]
        List<DirectorLerp> controllersList = new List<DirectorLerp>();

        public void SetTime(float time) 
        {
            for(int i = 0,size = controllersList.Count; i < size; i++) 
            {
                controllersList[i].time = time;
            }
        }

        public void AddController(DirectorLerp controller) 
        {
            if (!controllersList.Contains(controller))
            { 
               controllersList.Add(controller);
            }
        }
    }

    [SerializeField]
    List<ControllersDefinition> controllersDefinitionList = new List<ControllersDefinition>();

    protected void SetControllerDefinitionTime(float time, int index)
    {
        // index is a list position, not the ID; an index out of range throws
        // ArgumentOutOfRangeException.
        controllersDefinitionList[index].SetTime(time);
    }

    public void AddControllerToDefinition(DirectorLerp controller, string id) 
    {
        // Only the first set with a matching ID gets the controller; an unknown ID is ignored.
        foreach (var item in controllersDefinitionList)
        {
            if (item.ID == id) 
            {
                item.AddController(controller);
                return;
            }
        }
    }
}
