/*
 * Keeps a list of named factions and a square table of Relation values between them, stored as a
 * binary file under Resources. On Start, TryToLoad numbers each faction by its list position and
 * then loads the Relations asset. If the asset is missing, or its size does not match the faction
 * count, it builds an all-Neutral table and writes it back to disk. Awake publishes the instance
 * as a static singleton, and the string indexer finds a faction by name.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization;
using System.Security.Permissions;
using System.Runtime.Serialization.Formatters.Binary;


public class AllFractions : MonoBehaviour 
{
	public enum Relation
	{
		Neutral,
		Friendly,
		Enemy,
	}
	
	[System.Serializable]
	public class Fraction
	{
		public string m_name;
		/// <summary>
		/// Not serialized, so it holds the list index only after TryToLoad has run.
		/// </summary>
		[NonSerialized] public int m_number;
	}

	sealed class RelationBinder : SerializationBinder
	{
		/// <summary>
		/// Resolves only the Relation type name; any other name throws SerializationException,
		/// which aborts the Deserialize call.
		/// </summary>
		public override Type BindToType(string assemblyName, string typeName)
		{
			if (typeName == typeof(Relation).FullName)
				return typeof(Relation);
			throw new SerializationException("Unexpected type in relations data: " + typeName);
		}
	}
		
	public static AllFractions singleton;
	
	public List<Fraction> m_fractions;
	
	/// <summary>
	/// Sized fraction count by fraction count in TryToLoad; a new array defaults every entry to
	/// Neutral, the enum's zero value.
	/// </summary>
	public Relation[,] m_relations;
	
	void Awake()
	{
		singleton = this;
	}
    
    //Deserialize data if it is possible
	public void Deserialize(TextAsset asset)
	{
		BinaryFormatter bFormatter = new BinaryFormatter();
		bFormatter.Binder = new RelationBinder();
		MemoryStream mStream = new MemoryStream(asset.bytes);
		// The as cast leaves m_relations null if the stream holds an object of another type.
		m_relations = bFormatter.Deserialize(mStream) as Relation[,];
	}
	
	public void Serialize()
	{
		try
		{
		//Serialize relation array to Assets/Resources/Relations.Bytes
			BinaryFormatter bFormatter = new BinaryFormatter();
			// FileMode.Create overwrites an existing file; the path lies inside the project's
			// Assets folder.
			FileStream mStream = new FileStream(Application.dataPath + "/Resources/Relations.bytes", FileMode.Create);
			// Closing flushes the stream and releases the file.
			bFormatter.Serialize(mStream, m_relations);
			mStream.Close();
		}
		catch (IOException e)
		{
			Debug.LogError("Fractions serialization error " + e.Message);
		}
	}
	
	public void TryToLoad()
	{
		//Numerate fractions
		for (int i = 0; i < m_fractions.Count; i++)
			m_fractions[i].m_number = i;

		//load relations from resources folder
		TextAsset asset = Resources.Load("Relations") as TextAsset;
		if (asset != null)
		{
			BinaryFormatter bFormatter = new BinaryFormatter();
			bFormatter.Binder = new RelationBinder();
			MemoryStream mStream = new MemoryStream(asset.bytes);
			m_relations = bFormatter.Deserialize(mStream) as Relation[,];
			// Only the first dimension is compared. For example, a stored 3x3 table with four
			// factions is replaced by a fresh 4x4 all-Neutral table, and the old relations are
			// lost.
			if (m_relations.GetLength(0) != m_fractions.Count)
			{
				m_relations = new Relation[m_fractions.Count,m_fractions.Count];
				Serialize();
			}
		}
		//if not exist than create one
		else
		{
			m_relations = new Relation[m_fractions.Count,m_fractions.Count];
			Serialize();
		}
	}
	
	void Start()
	{
		TryToLoad();
	}
	
	/// <summary>
	/// Linear search returning the first faction with that name, or null if there is none.
	/// </summary>
	public Fraction this[string fractionName]
	{
		get
		{
			foreach(Fraction f in m_fractions)
			{
				if (f.m_name == fractionName)
					return f;
			}
			return null;
		}
	}


	void Update () {
		
	}
}
