/*
 * Defines the stackable ring pieces, the broken-piece holders that replace them, and the skin data
 * that picks their entities. A Ring gets its mesh, collider and kinematic rigidbody from
 * CreateMeshUsingHeight. Until ConvertToFreeFalling hands it to physics, it turns toward the
 * camera, or spins if it is the combo ring. Once falling, each physics step keeps it upright and
 * on the vertical axis until it drops below the gameplay limit plane. RingShattersHolder caches
 * its pieces and their starting poses in Init and restores them in ReInit. After Explode it either
 * pulls the pieces toward a point near the top-right of the view or pushes them outward, then
 * returns itself to the ContentManager pool.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Pooled ring. CreateMeshUsingHeight must run before ReInit, ConvertToFreeFalling or FixedUpdate,
/// since all of them use the collider and rigidbody it adds.
/// </summary>
public class Ring : MonoBehaviour, IReusableSpawnableObject
{
    /// <summary>
    /// Child object made by CreateMeshUsingHeight. The Entity setter writes this object's material,
    /// so a non-null Entity can only be assigned after the mesh exists.
    /// </summary>
    private GameObject m_meshObject;

    private Entity m_entity;

    private Rigidbody m_rigidbody;
    private MeshCollider m_collider;

    /// <summary>
    /// Requested height divided by GameplayManager's CurrentRingHeight; for example, 1.5 / 0.5
    /// gives 3. A height of 0 gives a Size of 0, even though the mesh is then built at full height.
    /// </summary>
    public float Size { get; private set; }

    public bool IsFreeFalling { get; private set; }

    public Entity Entity
    {
        get { return m_entity; }
        set
        {
            // The material is reapplied only when the entity actually changes. Assigning null
            // keeps whatever material the mesh already had.
            if (m_entity != value)
            {
                m_entity = value;

                if (m_entity != null)
                {
                    // apply visual texture and color
                    m_meshObject.GetComponent<Renderer>().sharedMaterial = m_entity.Material;
                }
            }
        }
    }

    private void FixedUpdate()
    {
        if (IsFreeFalling)
        {
            // limit the ring's maximum inclination
            float maximumInclinationAngle = 20f;
            // eulerAngles reports 0 to 360 degrees, so values above 180 are shifted into the -180
            // to 180 range before clamping. For example, 350 becomes -10 and is left alone, while
            // 300 becomes -60 and is clamped to -20.
            Vector3 localRotation = m_rigidbody.rotation.eulerAngles;
            if (localRotation.x > 180)
            {
                localRotation.x -= 360;
            }

            if (localRotation.z > 180)
            {
                localRotation.z -= 360;
            }

            if (localRotation.x > maximumInclinationAngle ||
                localRotation.x < -maximumInclinationAngle ||
                localRotation.z > maximumInclinationAngle ||
                localRotation.z < -maximumInclinationAngle)
            {
                // Only X and Z are clamped; the Y heading is kept as it is, so the ring can still
                // turn about the vertical axis.
                m_rigidbody.rotation = Quaternion.Euler(new Vector3(
                    Mathf.Clamp(localRotation.x, -maximumInclinationAngle, maximumInclinationAngle),
                    localRotation.y,
                    Mathf.Clamp(localRotation.z, -maximumInclinationAngle, maximumInclinationAngle)));
            }

            // reset the ring's X and Z position; this prevents accidental mid-air moving
            transform.position = new Vector3(0, transform.position.y, 0);
            // Horizontal velocity is zeroed as well, so the next physics step cannot carry the
            // ring sideways. Together with the frozen X and Z position constraints, this keeps the
            // ring on the central axis.
            m_rigidbody.velocity = new Vector3(0, m_rigidbody.velocity.y, 0);

            // disable physics too
            if (m_rigidbody.position.y < SingletonGameObject<GameplayManager>.Instance.GetLimitPlaneHeight())
            {
                // Below the limit plane, Endless mode shrinks the ring and then sends it back to
                // the pool. Any other mode lays the ring flat, keeping only its Y heading, and
                // puts its rigidbody to sleep.
                if (SingletonGameObject<GameplayManager>.Instance.CurrentGameMode == GameplayManager.GameMode.Endless)
                {
                    PlayShrinkAnimation(SingletonGameObject<SettingsManager>.Instance.RingResolveAnimationTime, ring =>
                    {
                        // return this ring to the pool
                        SingletonGameObject<ContentManager>.Instance.ReturnRingToPool(ring);
                    });
                }
                else
                {
                    m_rigidbody.rotation = Quaternion.Euler(0, localRotation.y, 0);
                    m_rigidbody.Sleep();
                }
            }
        }
        else
        {
            // update this ring position and rotation to always face the camera
            transform.position = new Vector3(0, transform.position.y, 0);

            // The ring whose entity type matches the current skin's combo ring type spins at 50
            // degrees per second. Inside FixedUpdate, Time.deltaTime is the fixed timestep, so
            // this rate does not depend on frame rate.
            if (Entity.Type == SingletonGameObject<GameplayManager>.Instance.CurrentSkin.ComboRingEntity.Type)
            {
                transform.Rotate(Vector3.up * 50 * Time.deltaTime);
            }
            else
            {
                // Crossing the camera-to-ring vector with up gives a horizontal vector
                // perpendicular to the line of sight. The ring's forward axis is then turned to
                // face along it.
                Vector3 newDirection = Vector3.Cross(transform.position - Camera.main.transform.position, Vector3.up);
                transform.rotation = Quaternion.LookRotation(newDirection, Vector3.up);
            }
        }
    }

    /// <summary>
    /// Only clears the falling flag and sets the layer. Unlike ReInit, it leaves scale, collider
    /// and rigidbody untouched.
    /// </summary>
    public void Init()
    {
        IsFreeFalling = false;

        SetLayerRecursively(LayerMask.NameToLayer("Ring"));
    }

    public void ReInit()
    {
        // Stopping coroutines cancels any running shrink, so its pool-return callback no longer
        // fires after the ring is reused.
        StopAllCoroutines();

        m_collider.enabled = false;

        m_rigidbody.isKinematic = true;
        transform.localScale = Vector3.one;

        IsFreeFalling = false;

        SetLayerRecursively(LayerMask.NameToLayer("Ring"));
    }

    public void CreateMeshUsingHeight(float height)
    {
        SettingsManager settings = SingletonGameObject<SettingsManager>.Instance;
        GameplayManager gameplayManager = SingletonGameObject<GameplayManager>.Instance;
        
        Size = height / gameplayManager.CurrentRingHeight;
        // A height of 0 or less falls back to the current ring height, so the mesh is never built
        // with a non-positive height.
        float meshHeight = (height > 0 ? height : gameplayManager.CurrentRingHeight);
        m_meshObject = MeshGenerator.CreateRing(
            meshHeight, 
            gameplayManager.CurrentRingOuterRadius,
            gameplayManager.CurrentRingInnerRadius,
            settings.RingRadialPointsCount, null, 0.2f, 1, true, true);

        m_meshObject.transform.rotation = Quaternion.identity;

        // set the name to this child
        m_meshObject.name = "Mesh";

        // set the mesh to be child of ring's parent object
        m_meshObject.transform.SetParent(transform);

        // Unity requires a MeshCollider to be convex to work on a non-kinematic Rigidbody, and
        // ConvertToFreeFalling later makes this rigidbody non-kinematic.
        m_collider = m_meshObject.AddComponent<MeshCollider>();
        m_collider.convex = true;
        
        // add the rigidbody
        m_rigidbody = gameObject.AddComponent<Rigidbody>();
        m_rigidbody.mass = 1000;
        // With X and Z position frozen, physics can move the ring only vertically.
        m_rigidbody.constraints = RigidbodyConstraints.FreezePositionX |
                                  RigidbodyConstraints.FreezePositionZ;
        // The ring starts kinematic with its collider off; ConvertToFreeFalling switches both.
        m_rigidbody.isKinematic = true;
        m_collider.enabled = false;
    }

    public void ConvertToFreeFalling()
    {
        IsFreeFalling = true;

        m_collider.enabled = true;
        m_rigidbody.isKinematic = false;
        // VelocityChange adds AdditionalFallingRingAcceleration directly to the downward speed,
        // ignoring mass, so the ring starts falling at that speed rather than from rest.
        m_rigidbody.AddForce(
            -Vector3.up * SingletonGameObject<SettingsManager>.Instance.AdditionalFallingRingAcceleration,
            ForceMode.VelocityChange);

        // The layer is also applied to the mesh child, because the collider lives on that child.
        SetLayerRecursively(LayerMask.NameToLayer("FallingRing"));
    }

    public void PlayShrinkAnimation(float time, Action<Ring> onAnimationFinished)
    {
        StartCoroutine(ShrinkAnimationCoroutine(time, onAnimationFinished));
    }

    private void SetLayerRecursively(int layerNumber)
    {
        gameObject.layer = layerNumber;
        // Passing true includes inactive children. The returned array also holds this object's own
        // transform, so the root's layer is set twice.
        Transform[] children = GetComponentsInChildren<Transform>(true);
        foreach (Transform child in children)
        {
            child.gameObject.layer = layerNumber;
        }
    }

    private IEnumerator ShrinkAnimationCoroutine(float time, Action<Ring> onAnimationFinished)
    {
        float timeElapsed = 0;

        Vector3 startingScale = transform.localScale;
        // Only X and Z shrink, and they stop at 0.01 rather than zero; the Y scale stays
        // unchanged.
        Vector3 targetScale = new Vector3(0.01f, startingScale.y, 0.01f);

        // Progress is timeElapsed / time, so the last step drawn is just under 1 and the scale may
        // stop slightly short of the target. With a time of 0 or less the loop is skipped and the
        // callback runs at once.
        while (timeElapsed < time)
        {
            transform.localScale = Vector3.Lerp(startingScale, targetScale, timeElapsed / time);
            timeElapsed += Time.deltaTime;

            yield return null;
        }

        onAnimationFinished.SafeInvoke(this);
    }

    #region Implementations

    /// <summary>
    /// Explicit interface member that gives the pool this component's GameObject.
    /// </summary>
    GameObject IReusableSpawnableObject.gameObject
    {
        get { return gameObject; }
    }

    #endregion
}

/// <summary>
/// Holder for the pieces of a broken ring. Init must run before Entity, ReInit or Explode, since
/// all of them use the arrays and dictionaries it fills.
/// </summary>
public class RingShattersHolder : MonoBehaviour, IReusableSpawnableObject
{
    /// <summary>
    /// A viewport point near the top-right corner of the screen. The attraction target is the point
    /// 50 units along the camera ray through it.
    /// </summary>
    static Vector3 AttractionViewportPoint = new Vector3(0.9f, 0.95f, 0);
    static float AttractionDistance = 50f;
    /// <summary>
    /// A piece is hidden once its squared distance to the target is 30 or less, that is, within
    /// about 5.48 units.
    /// </summary>
    static float AttractionDestroySqrMagnitude = 30f;
    /// <summary>
    /// Sets the size of the attraction pull and the base of the random push range, which runs from
    /// 15 to 60.
    /// </summary>
    static float AttractionForceModifier = 50f;

    private Entity m_entity;

    private Renderer[] m_shattersRenderers;
    private Rigidbody[] m_shattersRigidbodies;
    /// <summary>
    /// Starting local poses keyed by each piece's transform. Init records them and ReInit restores
    /// them.
    /// </summary>
    private Dictionary<Transform, Vector3> m_initialShattersPositions;
    private Dictionary<Transform, Quaternion> m_initialShattersRotations;

    /// <summary>
    /// Created on the first push and reused afterwards; every push redraws all of its values.
    /// </summary>
    private Dictionary<Rigidbody, float> m_pushingForces = null;

    public Entity Entity
    {
        get { return m_entity; }
        set
        {
            if (m_entity != value)
            {
                m_entity = value;

                if (m_entity != null)
                {
                    // apply visual texture and color
                    foreach (Renderer shatterRenderer in m_shattersRenderers)
                    {
                        shatterRenderer.sharedMaterial = m_entity.Material;
                    }
                }
            }
        }
    }

    public void Init()
    {
        //cache rigidbodies
        m_shattersRigidbodies = GetComponentsInChildren<Rigidbody>();

        m_initialShattersPositions = new Dictionary<Transform, Vector3>(m_shattersRigidbodies.Length);
        m_initialShattersRotations = new Dictionary<Transform, Quaternion>(m_shattersRigidbodies.Length);
        foreach (Rigidbody shatter in m_shattersRigidbodies)
        {
            m_initialShattersPositions.Add(shatter.transform, shatter.transform.localPosition);
            m_initialShattersRotations.Add(shatter.transform, shatter.transform.localRotation);
        }

        //cache renderers
        m_shattersRenderers = GetComponentsInChildren<Renderer>();
    }

    public void ReInit()
    {
        StopAllCoroutines();

        // Undoes what either ending of Explode did: attraction turns gravity off and hides pieces,
        // and both leave pieces moving.
        foreach (Rigidbody shatter in m_shattersRigidbodies)
        {
            shatter.velocity = Vector3.zero;
            shatter.angularVelocity = Vector3.zero;
            shatter.useGravity = true;
            shatter.gameObject.SetActive(true);
            shatter.transform.localPosition = m_initialShattersPositions[shatter.transform];
            shatter.transform.localRotation = m_initialShattersRotations[shatter.transform];
        }
    }

    public void Explode(Vector3 explosionCenter, bool isComboParticipant)
    {
        float force = SingletonGameObject<SettingsManager>.Instance.ShattersExplosionForce;
        float radius = SingletonGameObject<SettingsManager>.Instance.ShattersExplosionRadius;
        foreach (Rigidbody shatter in m_shattersRigidbodies)
        {
            // The explosion point is moved to each piece's own height, so pieces are pushed
            // outward from the ring's axis rather than up or down.
            Vector3 explosionPoint = new Vector3(explosionCenter.x, shatter.transform.position.y, explosionCenter.z);
            Rigidbody currentShatter = shatter;

            // Each piece's force is scheduled through CoroutineRunner with a 0.02 delay instead of
            // being applied immediately.
            SingletonGameObject<CoroutineRunner>.Instance.ExecuteAfterDelay(() =>
            {
                currentShatter.AddExplosionForce(force, explosionPoint, radius);
            }, 0.02f);
        }

        // Combo pieces start flying to the score point after a 0.2 delay. Other pieces wait a 5
        // delay and are then pushed for 5 seconds before the holder goes back to the pool.
        if (isComboParticipant)
        {
            SingletonGameObject<CoroutineRunner>.Instance.ExecuteAfterDelay(()=>
            {
                StartCoroutine(AttractShattersToScorePointCoroutine());
            }, 0.2f);
        }
        else
        {
            SingletonGameObject<CoroutineRunner>.Instance.ExecuteAfterDelay(()=>
            {
                StartCoroutine(PushShattersAwayFromCenterCoroutine());
            }, 5f);
        }
    }

    private IEnumerator AttractShattersToScorePointCoroutine()
    {
        // Pieces are frozen in place for 0.2 seconds before gravity is turned off and the pull
        // begins.
        foreach (Rigidbody shatter in m_shattersRigidbodies)
        {
            shatter.isKinematic = true;
        }

        yield return new WaitForSeconds(0.2f);

        foreach (Rigidbody shatter in m_shattersRigidbodies)
        {
            shatter.isKinematic = false;
            shatter.useGravity = false;
        }

        // The target is fixed once when the pull starts, so later camera movement does not change
        // it.
        Vector3 targetPosition = Camera.main.ViewportPointToRay(AttractionViewportPoint).GetPoint(AttractionDistance);

        float timeAttractionStarted = Time.time;
        // The loop ends when this count reaches zero or after 10 seconds, whichever comes first.
        // Pieces that never arrive therefore still let the holder return to the pool.
        int remainingRigidbodies = m_shattersRigidbodies.Length;

        //do until all shatters are attracted or looking to destination for too long
        while (remainingRigidbodies > 0 && timeAttractionStarted + 10 > Time.time)
        {
            foreach (Rigidbody shatter in m_shattersRigidbodies)
            {
                // Deactivated pieces are still in the array; they are skipped, so the counter drops
                // once for each piece.
                if (!shatter.gameObject.activeSelf)
                {
                    continue;
                }
                // A piece close enough to the target is hidden and counted. A farther piece gets a
                // pull of strength 50 toward the target on every physics step.
                if ((targetPosition - shatter.position).sqrMagnitude <= AttractionDestroySqrMagnitude)
                {
                    shatter.gameObject.SetActive(false);
                    remainingRigidbodies--;
                }
                else
                {
                    shatter.AddForce((targetPosition - shatter.position).normalized * AttractionForceModifier,
                        ForceMode.Force);
                }
            }

            yield return new WaitForFixedUpdate();
        }

        //return holder to pool
        SingletonGameObject<ContentManager>.Instance.ReturnShattersHolderToPool(this);
    }

    private IEnumerator PushShattersAwayFromCenterCoroutine()
    {
        if (m_pushingForces == null)
        {
            m_pushingForces = new Dictionary<Rigidbody, float>(m_shattersRigidbodies.Length);
        }

        //generate random force for this shatter
        foreach (Rigidbody shatter in m_shattersRigidbodies)
        {
            // Each piece gets a push strength between 15 and 60 (0.3 and 1.2 times 50), which it
            // keeps for the whole push.
            m_pushingForces[shatter] = UnityEngine.Random.Range(AttractionForceModifier * 0.3f,
                AttractionForceModifier * 1.2f);
        }

        float timePushingStarted = Time.time;

        //do untill timeout
        while (timePushingStarted + 5 > Time.time)
        {
            foreach (Rigidbody shatter in m_shattersRigidbodies)
            {
                // position.normalized points from the world origin to the piece, so the push goes
                // away from the origin, including its vertical component.
                shatter.AddForce(shatter.position.normalized * m_pushingForces[shatter],
                    ForceMode.Force);
            }

            yield return new WaitForFixedUpdate();
        }

        //return holder to pool
        SingletonGameObject<ContentManager>.Instance.ReturnShattersHolderToPool(this);
    }

    #region Implementations

    GameObject IReusableSpawnableObject.gameObject
    {
        get { return gameObject; }
    }

    #endregion
}

/// <summary>
/// Serializable skin data. Id stays at int.MinValue unless a value is set, and the combo ring
/// entity is stored apart from the Entities list.
/// </summary>
[Serializable]
public class SkinSettings
{
    [SerializeField]
    public int Id = int.MinValue;

    [SerializeField]
    public List<Entity> Entities;

    [SerializeField]
    public Entity ComboRingEntity;
}
