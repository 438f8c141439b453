/*
 * Holds a process-wide dictionary guarded by a lock on itself; SetSteps adds or overwrites names
 * and never removes any.
 */
using System.Collections.Generic;
using Model;

namespace BLL
{
    /// <summary>
    /// 步骤 id 到步骤名称的对照，保存在内存中，供导出使用
    /// </summary>
    public static class FlowstepsnameManager
    {
        private static readonly Dictionary<string, string> names = new Dictionary<string, string>();

        public static void SetSteps(IList<StepName> steps)
        {
            lock (names)
            {
                foreach (StepName step in steps)
                {
                    names[step.Id] = step.Name;
                }
            }
        }

        public static string GetStepNameById(string step)
        {
            lock (names)
            {
                string name;
                // An unknown id is returned as it is, and a null id returns null.
                return step != null && names.TryGetValue(step, out name) ? name : step;
            }
        }
    }
}
