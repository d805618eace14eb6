/*
 * Shows a share of the child schools, inactive ones included, for an accuracy clamped to 0..1:
 * with 8 schools and accuracy 0.4, 0.4*8=3.2 rounds to 3, so the first 3 are active.
 */
using UnityEngine;

namespace Cytera.LifePlatform
{
    public class DecorativeFishSet : MonoBehaviour
    {
        public void SetAccuracy(float accuracy)
        {
            SchoolSwimBehavior[] schools = GetComponentsInChildren<SchoolSwimBehavior>(true);
            int shown = Mathf.RoundToInt(Mathf.Clamp01(accuracy) * schools.Length);
            for (int i = 0; i < schools.Length; i++)
            {
                schools[i].gameObject.SetActive(i < shown);
            }
        }
    }
}
