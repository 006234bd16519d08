/*
 * Shifts and rotates this object once, at Start, by configured offsets in either local or world
 * space.
 */
namespace BCDungeon
{
    using UnityEngine;

    public class SkillShotOffset : MonoBehaviour, ISkillShot
    {
        [SerializeField]
        private Vector3 m_translationOffset;
        [SerializeField]
        private Vector3 m_rotationalOffset;
        [SerializeField]
        private bool m_localSpace = true;

        private Vector3 translationOffset
        {
            get { return m_translationOffset; }
        }
        private Vector3 rotationalOffset
        {
            get { return m_rotationalOffset; }
        }
        private bool localSpace
        {
            get { return m_localSpace; }
        }

        #region Skill Shot
        public GameObject caster {get;set;}
        public int sourceLevel {get;set;}
        #endregion
        void Start()
        {
            Transform cachedTransform=gameObject.transform;

            // Local space means it translates and rotates in the given local space by the amount in the specified variable.
            if (localSpace)
            {
                // Rotating the offset by the current rotation makes it relative to the object's
                // facing: for an object yawed 90 degrees, an offset of (0, 0, 1) moves it one unit
                // along world +X.
                Vector3 relTranslationOffset = cachedTransform.rotation * translationOffset;
                cachedTransform.position += relTranslationOffset;
                Vector3 eulerAngleRot = cachedTransform.localEulerAngles;
                // Euler angles are added component by component and turned back into a rotation;
                // local mode works on localEulerAngles, so the parent's rotation is not included.
                eulerAngleRot += rotationalOffset;
                cachedTransform.localRotation = Quaternion.Euler(eulerAngleRot);
            }
            // Else it translates in world space by the amount in the specified variable.
            else
            {
                // World mode adds the offset unchanged and works on world Euler angles, ignoring
                // the object's facing.
                cachedTransform.position += translationOffset;
                Vector3 eulerAngleRot = cachedTransform.eulerAngles;
                eulerAngleRot += rotationalOffset;
                cachedTransform.rotation = Quaternion.Euler(eulerAngleRot);
            }
        }
    }
}
