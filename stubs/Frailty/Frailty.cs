// Stand-in for the Frailty mod, which can't be had here: the player's conditions (with the Calm
// buff that its medicine add-on gives), each counting down, and the HUD column with one icon per
// condition. Nothing is drawn.
using System.Collections.Generic;
using Frailty.Manager;
using UnityEngine;

namespace Frailty.Manager
{
    public enum ConditionType { BrokenLeg, FracturedLeg, BrokenArm, FracturedArm, Bleeding, Calm }

    public class Condition
    {
        public ConditionType type;
        /// <summary>Seconds left.</summary>
        public float duration;
    }

    /// <summary>Sits on the player.</summary>
    public class ConditionManager : MonoBehaviour
    {
        public List<Condition> conditions = new List<Condition>();

        /// <summary>Counts every condition down by the frame time, drops the ended ones and shows the rest.</summary>
        public void Update()
        {
            foreach (var condition in conditions) condition.duration -= Time.deltaTime;
            conditions.RemoveAll(c => c.duration <= 0f);
            Patches.HUDPatch.Show(conditions);
        }
    }
}

namespace Frailty.Patches
{
    public static class HUDPatch
    {
        /// <summary>The condition column on the HUD: one active child per shown condition.</summary>
        public static GameObject conditionHud;

        internal static void Show(List<Condition> conditions)
        {
            if (conditionHud == null)
            {
                if (HUDManager.Instance == null || HUDManager.Instance.HUDContainer == null) return;
                conditionHud = new GameObject("FrailtyConditions", typeof(RectTransform));
                conditionHud.transform.SetParent(HUDManager.Instance.HUDContainer.transform, false);
            }
            var column = conditionHud.transform;
            while (column.childCount < conditions.Count)
                new GameObject("Condition", typeof(RectTransform)).transform.SetParent(column, false);
            for (var i = 0; i < column.childCount; i++)
            {
                var icon = column.GetChild(i).gameObject;
                icon.SetActive(i < conditions.Count);
                if (i < conditions.Count) icon.name = conditions[i].type.ToString();
            }
        }
    }
}
