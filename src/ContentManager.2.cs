/*
 * Builds and owns object pools for column segments, for shatter holders and, per allowed slice
 * height, for rings, and hands out pooled objects tagged with an Entity. Ring pools are keyed by
 * each height's ratio to the current ring height, scaled to an integer, so getting and returning a
 * ring must use the same ratio. RepopulatePools deletes every pool and runs Init again, so the
 * pool sizes follow the current level and ring height.
 */
using UnityEngine;
using System.Collections.Generic;


public class ContentManager : SingletonGameObject<ContentManager>
{
	private SpawnableObjectPool m_columnSegmentsPool;
	private Dictionary<int, SpawnableObjectPool> m_ringsPools;
	private SpawnableObjectPool m_shattersPool;


	protected override void Init()
	{
		base.Init();

		// The curve value for the current level is rounded and ten spares are added: a value of
		// 24.6 gives 35 segments.
		int columnSegmentsToPrepopulateCount = Mathf.RoundToInt(SettingsManager.Instance.SegmentsOnScreenCountByLevel.Evaluate(GameplayManager.Instance.EndlessModeLevel)) + 10;
		m_columnSegmentsPool = SpawnableObjectPool.CreatePool("ColumnSegments", columnSegmentsToPrepopulateCount, () =>
		{
			ColumnSegment newSegment = new GameObject("ColumnSegment").AddComponent<ColumnSegment>();
			return newSegment;
		},
		segment =>
		{
			Object.Destroy(segment.gameObject);
		});
		m_columnSegmentsPool.transform.SetParent(transform);

		m_shattersPool = SpawnableObjectPool.CreatePool("Shatters", 20, () =>
			{
				List<RingShattersHolder> shattersPrefabsList = SettingsManager.Instance.ShatteredColumnSegments;
				// Each new holder picks a random prefab, so one pool mixes shatter variants.
				RingShattersHolder newShattersHolder = Instantiate(shattersPrefabsList[Random.Range(0, shattersPrefabsList.Count)]) as RingShattersHolder;
				return newShattersHolder;
			},
			shattersHolder =>
			{
				Object.Destroy(shattersHolder.gameObject);
			});
		m_shattersPool.transform.SetParent(transform);

		m_ringsPools = new Dictionary<int, SpawnableObjectPool>(SettingsManager.Instance.PossibleRingSlicesHeights.Length);
		float baseRingHeight = GameplayManager.Instance.CurrentRingHeight;
		foreach (float height in SettingsManager.Instance.PossibleRingSlicesHeights)
		{
			// Example: a height of 0.5 with a base ring height of 1 gives size 0.5 and key 500000.
			float size = height / baseRingHeight;
		
			SpawnableObjectPool ringsPool = SpawnableObjectPool.CreatePool("Rings_" + size, 10, () =>
			{
				Ring ring = new GameObject("Ring_" + size).AddComponent<Ring>();
				ring.CreateMeshUsingHeight(height);
				return ring;
			}, 
			ring =>
			{
				Object.Destroy(ring.gameObject);
			});
			ringsPool.transform.SetParent(transform);

			// Dictionary.Add throws if two heights give the same key.
			m_ringsPools.Add(GetDictionaryKeyFromRingSize(size), ringsPool);
		}
	}


	public Ring GetRingFromPool(Entity entity, float size)
	{
		// A size with no pool makes the dictionary indexer throw KeyNotFoundException.
		Ring ring = m_ringsPools[GetDictionaryKeyFromRingSize(size)].GetObject() as Ring;
		ring.Entity = entity;
		return ring;
	}


	public ColumnSegment GetColumnSegmentFromPool(Entity entity)
	{
		ColumnSegment columnSegment = m_columnSegmentsPool.GetObject() as ColumnSegment;
		columnSegment.Entity = entity;
		return columnSegment;
	}


	public RingShattersHolder GetShattersObjectFromPool(Entity entity)
	{
		RingShattersHolder shattersHolder = m_shattersPool.GetObject() as RingShattersHolder;
		shattersHolder.Entity = entity;
		return shattersHolder;
	}


	public void ReturnRingToPool(Ring ring)
	{
		// Hack to dispose particles - they are used as a child of this ring
		// But by calling return object to pool will return instance to pool, 
			// so it will be stuck in hierarchy and we want to dispose it
		foreach (Transform particlesTransform in ring.transform)
		{
			// Matches "effect" anywhere in the child's name, in any case.
			if (particlesTransform.gameObject.name.ToLower().Contains("effect"))
			{
				Object.Destroy(particlesTransform.gameObject);
			}
		}

		// The ring's Size must give a key that was created in Init.
		int ringDictionaryKey = GetDictionaryKeyFromRingSize(ring.Size);

		m_ringsPools[ringDictionaryKey].ReturnObject(ring);
	}


	public void ReturnColumnSegmentToPool(ColumnSegment columnSegment)
	{
		m_columnSegmentsPool.ReturnObject(columnSegment);
	}


	public void ReturnShattersHolderToPool(RingShattersHolder shattersHolder)
	{
		m_shattersPool.ReturnObject(shattersHolder);
	}


	public void RepopulatePools()
	{
		m_columnSegmentsPool.DeleteAllObjects();
		m_columnSegmentsPool = null;

		m_shattersPool.DeleteAllObjects();
		m_shattersPool = null;

		foreach (SpawnableObjectPool ringsPool in m_ringsPools.Values)
		{
			ringsPool.DeleteAllObjects();
		}
		m_ringsPools.Clear();
		m_ringsPools = null;

		// Rebuilds every pool from the current level and ring height.
		Init();
	}


	private int GetDictionaryKeyFromRingSize(float height)
	{
		// Scaling by a million and rounding lets float sizes that differ only by tiny rounding
		// error map to the same key.
		return Mathf.RoundToInt(height * 1e6f);
	}
}
