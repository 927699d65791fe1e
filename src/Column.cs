/*
 * Keeps a vertical stack of pooled ColumnSegment objects in a linked list, bottom first, and
 * places them each frame above a base offset that eases toward a moving target. Segments enter
 * through GenerateSegment or GenerateRandomSegment. They leave through ResolveSegment, which
 * starts a shrink animation whose callback unlinks and pools the segment; until that callback
 * runs, the segment is counted in m_segmentsPlayingResolvingAnimation. The height and entity
 * queries feed the two combo resolvers, and every resolution schedules a replacement segment. The
 * bonus combo also runs a slow-motion effect through Time.timeScale.
 */
using System;
using System.Collections;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;

public class Column : MonoBehaviour {

	/// <summary>
	/// Ordered bottom to top: RepositionSegments stacks segments in list order, and the combo scans
	/// treat list neighbours as touching segments.
	/// </summary>
	private readonly LinkedList<ColumnSegment> m_segments = new LinkedList<ColumnSegment>();

	/// <summary>
	/// Raised in ResolveSegment, lowered in its shrink callback, and reset by Clear; it counts
	/// segments still in the list but already on their way out.
	/// </summary>
	private int m_segmentsPlayingResolvingAnimation;

	private float m_currentBasePositionOffset;

	// The physics step before any slow motion, which every slow motion restores.
	private float m_initFixedDeltaTime;

	private void Start() {
        // Read here, before any bonus combo can have divided it by five.
        m_initFixedDeltaTime = Time.fixedDeltaTime;
        // Create core cylinder
        GameObject core = GameObject.CreatePrimitive(PrimitiveType.Cylinder);
        core.name = "ColumnCore";
        // A Unity cylinder primitive is two units tall, so scale 15 at height 14 makes the core
        // span from -1 to 29.
        core.transform.position = new Vector3(0f, 14f, 0f);
        core.transform.localScale = new Vector3(1.75f, 15f, 1.75f);
        core.transform.SetParent(transform);
    }

	private void LateUpdate() {
		// The offset stops easing while paused, but RepositionSegments still runs each frame so
		// positions keep following each segment's Size.
		if (!SingletonGameObject<GameplayManager>.Instance.IsPaused) {
			RecalculateBasePositionOffset();
		}

		RepositionSegments();
	}

	public void GenerateRandomSegment(bool animated = true, bool allowRecurringEntities = false) {
		List<Entity> currentEntities = SingletonGameObject<GameplayManager>.Instance.CurrentSkin.Entities;
		if (!allowRecurringEntities) {
            // Drops entities of the same type as the top segment, so a new segment differs from
            // the one below it; on an empty column every entity is kept.
            currentEntities = currentEntities.FindAll((e) => m_segments.Count == 0 || e.Type != m_segments.Last.Value.Entity.Type);
		}
		Entity entity = currentEntities[UnityEngine.Random.Range(0, currentEntities.Count)];

		GenerateSegment(entity, animated: animated);
	}

	public ColumnSegment GenerateSegment(Entity entity, bool animated = true) {
		ColumnSegment segment = CreateNewSegment(entity);
		m_segments.AddLast(segment);

		// A grow starts at Size 0, so the segments above rise as this one grows instead of
		// jumping.
		if (animated) {
			segment.PlayGrowAnimation(SingletonGameObject<SettingsManager>.Instance.RingResolveAnimationTime);
		}

		return segment;
	}

	public void Clear() {
		// Segments are pooled at once, even mid-shrink, so the counter and offset are reset by
		// hand below.
		foreach(ColumnSegment segment in m_segments) {
			SingletonGameObject<ContentManager>.Instance.ReturnColumnSegmentToPool(segment);
		}

		m_segments.Clear();
		m_segmentsPlayingResolvingAnimation = 0;
		m_currentBasePositionOffset = 0f;
	}

	/// <summary>
	/// Collects entities of non-shrinking segments at or above minHeight; if none qualify, the top
	/// segment's entity is used when it is not shrinking.
	/// </summary>
	public HashSet<Entity> GetUsedEntities(float minHeight) {
        var entities = new HashSet<Entity>();

		foreach(ColumnSegment segment in m_segments) {
			if (segment.transform.position.y >= minHeight && !segment.IsShrinked) {
				entities.Add(segment.Entity);
			}
		}

        if (entities.Count == 0 && m_segments.Count != 0 && !m_segments.Last.Value.IsShrinked) {
            entities.Add(m_segments.Last.Value.Entity);
        }

		return entities;
	}

	public int GetEntitiesCount(Entity entity, float minHeight = 0f) {
		int count = 0;
		// This value is the segment height minus half the ring height; a segment counts when its
		// bottom plus this reaches minHeight. Example: segment height 1 and ring height 0.4 give
		// 0.8, so a segment at 2.3 counts for minHeight 3.
		float halfOfSegmentHeight = SingletonGameObject<GameplayManager>.Instance.CurrentSegmentHeight - SingletonGameObject<GameplayManager>.Instance.CurrentRingHeight / 2;
		foreach(ColumnSegment segment in m_segments) {
			if (segment.transform.position.y + halfOfSegmentHeight >= minHeight &&
                segment.Entity.Type == entity.Type &&
                !segment.IsShrinked) {

				count++;
			}
		}
		return count;
	}

	public int GetPlayableSegmentsCount() {
		// Without those ones, which are playing resolved animation and will be removed soon
		return Math.Max(m_segments.Count - m_segmentsPlayingResolvingAnimation, 0);
	}

    /// <summary>
    /// Returns the lowest segment whose span [y, y + segment height) contains height, or null; the
    /// span ignores Size, so a shrinking segment still answers for its full height.
    /// </summary>
    public ColumnSegment GetSegmentAtHeight(float height) {
        foreach (ColumnSegment segment in m_segments) {
            if (segment.transform.position.y <= height && segment.transform.position.y + SingletonGameObject<GameplayManager>.Instance.CurrentSegmentHeight > height) {
                return segment;
            }
        }
        return null;
    }

    public List<ColumnSegment> GetSegmentsTouchingHeightRange(float minHeight, float maxHeight) {
        float rangeFraction = SingletonGameObject<SettingsManager>.Instance.MinRingSliceHeightFraction;
        float rangeHeight = SingletonGameObject<GameplayManager>.Instance.CurrentSegmentHeight * rangeFraction; // To make tap rather than swipe relatively narrow

        var list = new List<ColumnSegment>();

        foreach (ColumnSegment segment in m_segments) {
            float segmentMinHeight = segment.transform.position.y;
            float segmentMaxHeight = segmentMinHeight + SingletonGameObject<GameplayManager>.Instance.CurrentSegmentHeight;

            // Each segment's span is trimmed by rangeHeight at both ends before the overlap test.
            // Example: height 1 and fraction 0.25 give 0.25, so a segment from 2 to 3 is touched
            // only by ranges overlapping 2.25 to 2.75.
            if (segmentMinHeight + rangeHeight <= maxHeight && segmentMaxHeight - rangeHeight >= minHeight) {
                list.Add(segment);
            }
        }

        return list;
    }

    /// <summary>
    /// From each given segment of the entity's type, extends through same-type list neighbours both
    /// ways and adds up the count. At ColumnSegmentsInARowToMakeCombo or more, all collected
    /// segments resolve as a combo and true is returned; otherwise only the first collected one
    /// resolves and the count is reported as 0.
    /// </summary>
    public bool TryResolveSegmentsAsComboYomboWombo(Entity entity, List<ColumnSegment> segments, out int comboElementsCount) {
        comboElementsCount = 0;

        List<ColumnSegment> segmentsToResolve = new List<ColumnSegment>();
        List<ColumnSegment> segmentsListCopy = m_segments.ToList();

        foreach(ColumnSegment segment in segments) {
            if (segment.Entity.Type == entity.Type && !segmentsToResolve.Contains(segment)) {
                segmentsToResolve.Add(segment);
                int elementIndex = segmentsListCopy.IndexOf(segment);

                // A segment not in the column is logged and skipped; it stays in segmentsToResolve
                // but adds nothing to the count.
                if (elementIndex < 0) {
                    Debug.LogError("Segment has not been found among column's segments list.");
                    continue;
                }

                comboElementsCount++;

                // Go back while elements have the same entity
                for(int i = elementIndex - 1; i >= 0; i--) {
                    if (segmentsListCopy[i].Entity.Type == entity.Type) {
                        segmentsToResolve.Add(segmentsListCopy[i]);
                        comboElementsCount++;
                    } else {
                        break;
                    }
                }

                // Go forward while elements have the same entity
                for(int i = elementIndex + 1; i < segmentsListCopy.Count; i++) {
                    if (segmentsListCopy[i].Entity.Type == entity.Type) {
                        segmentsToResolve.Add(segmentsListCopy[i]);
                        comboElementsCount++;
                    } else {
                        break;
                    }
                }
            }
        }

        // Example: with a threshold of 3, a tapped segment with one same-type neighbour below and
        // one above gives 3 and resolves all three.
        if (comboElementsCount >= SingletonGameObject<SettingsManager>.Instance.ColumnSegmentsInARowToMakeCombo) {
            // Combo
            foreach(ColumnSegment segment in segmentsToResolve) {
                ResolveSegment(segment, isComboParticipant: true);
            }
            return true;
        } else {
            // No combo
            ResolveSegment(segmentsToResolve[0], isComboParticipant: false);
            comboElementsCount = 0;
            return false;
        }
    }

    /// <summary>
    /// Picks one entity type from the given segments, the one nearer the ring when two or more are
    /// given. It then resolves every segment of that type in the whole column, each with an
    /// explosion effect, and starts the slow motion. With no segments it reports 0 and does nothing
    /// else.
    /// </summary>
    public void ResolveSegmentsAsBonusCombo(Ring ring, List<ColumnSegment> segments, out int comboElementsCount) {
        var segmentsToResolve = new List<ColumnSegment>();
        var segmentsListCopy = m_segments.ToList();

        int typeToResolve = 0;

        if (segments.Count > 1) {
            float ringHeight = ring.transform.position.y;
            float segment0Height = segments[0].transform.position.y;
            float segment1Height = segments[1].transform.position.y;

            // Example: ring at 5 and segments at 4.2 and 5.1 give distances 0.8 and 0.1, so the
            // second segment's type wins; a tie also picks the second.
            if (Mathf.Abs(ringHeight - segment0Height) < Mathf.Abs(ringHeight - segment1Height)) {
                typeToResolve = segments[0].Entity.Type;
            } else {
                typeToResolve = segments[1].Entity.Type;
            }
        } else if (segments.Count == 1) {
            typeToResolve = segments[0].Entity.Type;
        } else {
            comboElementsCount = 0;
            return;
        }

        StartCoroutine(SlowMoCoroutine());

        segmentsToResolve = segmentsListCopy.FindAll(x => x.Entity.Type == typeToResolve);

        comboElementsCount = segmentsToResolve.Count;
        foreach (ColumnSegment segment in segmentsToResolve) {

            GameObject comboRingEffect = Instantiate(SingletonGameObject<SettingsManager>.Instance.ComboRingExplosionEffect);
            comboRingEffect.transform.position = segment.transform.position;
            SingletonGameObject<CoroutineRunner>.Instance.ExecuteAfterDelay(delegate {
                Destroy(comboRingEffect);
            }, 1f);
            
            ResolveSegment(segment, isComboParticipant: true);
        }
    }

    /// <summary>
    /// Eases Time.timeScale from 1 to 0.1 over 0.5 seconds, holds it for 0.5, then eases back to 1
    /// over 0.7, about 1.7 seconds in all. Time.unscaledDeltaTime keeps these durations in real
    /// time despite the slowed clock.
    /// </summary>
    private IEnumerator SlowMoCoroutine() {
        float initFixedDeltaTime = m_initFixedDeltaTime;
        // The physics step is a fifth of its normal length while slowed, and the end of the
        // coroutine restores it.
        Time.fixedDeltaTime = initFixedDeltaTime / 5;

        float lerpTime = 0.5f;
        float timePast = 0f;
        while(timePast < lerpTime) {
            Time.timeScale = Mathf.Lerp(1f, 0.1f, timePast / lerpTime);
            timePast += Time.unscaledDeltaTime;
            yield return null;
        }
        // Sets the exact end value, since the loop stops before the lerp fraction reaches 1.
        Time.timeScale = 0.1f;

        float slowMoTime = 0.5f;
        timePast = 0f;
        while (timePast < slowMoTime) {
            timePast += Time.unscaledDeltaTime;
            yield return null;
        }

        lerpTime = 0.7f;
        timePast = 0f;
        while (timePast < lerpTime) {
            Time.timeScale = Mathf.Lerp(0.1f, 1f, timePast / lerpTime);
            timePast += Time.unscaledDeltaTime;
            yield return null;
        }

        Time.timeScale = 1;
        Time.fixedDeltaTime = initFixedDeltaTime;
    }

    /// <summary>
    /// The segment counts as leaving at once, so GetPlayableSegmentsCount drops before the
    /// animation ends; the callback later unlinks it and returns it to the pool.
    /// </summary>
    private void ResolveSegment(ColumnSegment segment, bool isComboParticipant) {
		m_segmentsPlayingResolvingAnimation++;
		segment.PlayShrinkAnimation(SingletonGameObject<SettingsManager>.Instance.RingResolveAnimationTime, isComboParticipant, delegate(ColumnSegment seg) {
			m_segmentsPlayingResolvingAnimation--;

			m_segments.Remove(segment);
			SingletonGameObject<ContentManager>.Instance.ReturnColumnSegmentToPool(seg);
		});

		// In Endless mode a replacement spawns only while SegmentsLeftToSpawnInEndlessMode is
		// above 0, using one of it; other modes always spawn one. The delay equals the shrink
		// time.
		if (SingletonGameObject<GameplayManager>.Instance.CurrentGameMode == GameplayManager.GameMode.Endless) {
			if (SingletonGameObject<GameplayManager>.Instance.SegmentsLeftToSpawnInEndlessMode > 0) {
                SingletonGameObject<GameplayManager>.Instance.SegmentsLeftToSpawnInEndlessMode--;

                SingletonGameObject<CoroutineRunner>.Instance.ExecuteAfterDelay(delegate {
                    GenerateRandomSegment(animated: true);
                }, SingletonGameObject<SettingsManager>.Instance.RingResolveAnimationTime);
            }
		} else {
			SingletonGameObject<CoroutineRunner>.Instance.ExecuteAfterDelay(delegate {
				GenerateRandomSegment(animated: true);
			}, SingletonGameObject<SettingsManager>.Instance.RingResolveAnimationTime);
		}
	}

	private ColumnSegment CreateNewSegment(Entity entity) {
        ColumnSegment segment = SingletonGameObject<ContentManager>.Instance.GetColumnSegmentFromPool(entity);
		segment.transform.SetParent(transform);

		return segment;
	}

	/// <summary>
	/// The target is a quarter segment height for each playable segment short of the on-screen
	/// count, plus a wave of 1 + sin between 0 and 2. Example: 10 on screen, 8 playable and height
	/// 1 give 0.5, so the target swings between 0.5 and 2.5.
	/// </summary>
	private void RecalculateBasePositionOffset() {
		float segmentHeight = SingletonGameObject<GameplayManager>.Instance.CurrentSegmentHeight;
		float fallingSpeed = SingletonGameObject<SettingsManager>.Instance.ColumnMovementSpeedByLevel.Evaluate(SingletonGameObject<GameplayManager>.Instance.EndlessModeLevel);

		int segmentsOnScreenCount = SingletonGameObject<GameplayManager>.Instance.CurrentSegmentsOnScreenCount;
		int currentPlayableSegmentsCount = GetPlayableSegmentsCount();
		float min = (segmentsOnScreenCount - currentPlayableSegmentsCount) * segmentHeight / 4;

        min += 1 + Mathf.Sin(Time.time * fallingSpeed);
		// A factor of 4 * deltaTime closes about that share of the gap each frame, so the base
		// follows the target smoothly.
		m_currentBasePositionOffset = Mathf.Lerp(m_currentBasePositionOffset, min, 4 * Time.deltaTime);
	}

	/// <summary>
	/// Stacks segments upward from the base offset, each one raising the next by segmentHeight *
	/// Size, so a shrinking segment pulls those above it down. Example: offset 1, height 2 and
	/// sizes 1, 0.5, 1 place the segments at 1, 3 and 4.
	/// </summary>
	public void RepositionSegments() {
		float segmentHeight = SingletonGameObject<GameplayManager>.Instance.CurrentSegmentHeight;
		float currentHeightOffset = m_currentBasePositionOffset;

		foreach(ColumnSegment segment in m_segments) {
            segment.transform.position = transform.position + Vector3.up * currentHeightOffset;
			currentHeightOffset += segmentHeight * segment.Size;
		}
	}
}
