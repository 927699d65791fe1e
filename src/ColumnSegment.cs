/*
 * A pooled piece of the column. It builds its cylinder mesh once in Init, is reset by ReInit for
 * reuse, and shows its entity's material. Grow and shrink animations scale it on Y and drive Size,
 * which Column reads to stack segments. IsShrinked marks a segment that is still animating or
 * already gone.
 */
using System.Collections;
using UnityEngine;

public class ColumnSegment : MonoBehaviour, IReusableSpawnableObject {

	public float Size { get; private set; }

	public bool IsShrinked { get; private set; }

    /// <summary>
    /// The material is swapped only when the entity changes to a non-null one, so assigning the
    /// same entity again does nothing.
    /// </summary>
    public Entity Entity {
        get {
            return m_entity;
        }
        set {
            if (m_entity != value) {
                m_entity = value;

                if (m_entity != null) {
                    m_meshObject.GetComponent<Renderer>().sharedMaterial = m_entity.Material;
                }
            }
        }
    }

    private GameObject m_meshObject;
    private Entity m_entity;

	/// <summary>
	/// ReInit uses m_meshObject, so Init must run before ReInit.
	/// </summary>
	public void Init() {
		Size = 1f;

        SettingsManager settings = SingletonGameObject<SettingsManager>.Instance;
        GameplayManager gameplay = SingletonGameObject<GameplayManager>.Instance;

        m_meshObject = MeshGenerator.CreateCylinder(
            height: gameplay.CurrentSegmentHeight,
            radius: gameplay.CurrentSegmentRadius,
            radialPointsCount: settings.ColumnRadialPointsCount,
            material: null,
            uvTilingStepXAxis: 0.2f,
            uvTilingStepYAxis: 1f
        );
        m_meshObject.transform.rotation = Quaternion.Euler(0f, 235, 0f);

        m_meshObject.name = "Mesh";
		m_meshObject.transform.SetParent(transform);
    }
    
    public void ReInit() {
        // Stopping coroutines drops any unfinished size animation together with its callback, and
        // the mesh hidden by a shrink is shown again.
        this.StopAllCoroutines();
        m_meshObject.SetActive(true);
        transform.localScale = Vector3.one;
		Size = 1f;
		IsShrinked = false;
    }

	public void PlayGrowAnimation(float time, System.Action<ColumnSegment> onAnimationFinished = null) {
		// Stays marked until the grow finishes, so Column's entity queries skip it while it is
		// small.
		IsShrinked = true;
		onAnimationFinished += delegate(ColumnSegment seg) {
			IsShrinked = false;
		};
		StartCoroutine(SizeAnimationCoroutine(0f, 1f, time, onAnimationFinished));
	}

	public void PlayShrinkAnimation(float time, bool isComboParticipant, System.Action<ColumnSegment> onAnimationFinished = null) {
		// The mesh is hidden at once and shatters appear in its place; the remaining scale
		// animation only lowers the segments above through Size.
		IsShrinked = true;
		m_meshObject.SetActive(false);
        CreateShatters(isComboParticipant);
		StartCoroutine(SizeAnimationCoroutine(Size, 0f, time, onAnimationFinished));
	}

    #region Shatters

    private void CreateShatters(bool isComboParticipant) {
        RingShattersHolder shatters = SingletonGameObject<ContentManager>.Instance.GetShattersObjectFromPool(this.Entity);

        // A coin flip: on 1 the shatters start from the top of the segment with down as their up
        // vector, otherwise from its bottom with up.
        bool shouldLookUp = UnityEngine.Random.Range(0, 2) == 1;

        shatters.transform.rotation = UnityEngine.Quaternion.LookRotation(UnityEngine.Random.onUnitSphere, shouldLookUp ? Vector3.down : Vector3.up);
        shatters.transform.position = transform.position;
        if (shouldLookUp) {
            shatters.transform.position += Vector3.up * SingletonGameObject<GameplayManager>.Instance.CurrentSegmentHeight;
        }
        shatters.Explode(transform.position, isComboParticipant);
    }

    #endregion

    #region Animation Coroutine

    private IEnumerator SizeAnimationCoroutine(float startSize, float targetSize, float time, System.Action<ColumnSegment> onAnimationFinished) {
        float timeElapsed = 0f;
        Vector3 startingScale = new Vector3(transform.localScale.x, startSize, transform.localScale.z);
        Vector3 targetScale = new Vector3(startingScale.x, targetSize, startingScale.z);

        // Uses scaled deltaTime, so the animation follows Time.timeScale; a time of 0 or less
        // skips the loop and snaps straight to the target.
        while (timeElapsed < time) {
            transform.localScale = Vector3.Lerp(startingScale, targetScale, timeElapsed / time);
            Size = Mathf.Lerp(startSize, targetSize, timeElapsed / time);
            timeElapsed += Time.deltaTime;
            yield return null;
        }

        transform.localScale = targetScale;
        Size = targetSize;
        onAnimationFinished.SafeInvoke(this);
    }

    #endregion

    #region IReusableSpawnableObject

    GameObject IReusableSpawnableObject.gameObject {
        get {
            return gameObject;
        }
    }

    #endregion
}
