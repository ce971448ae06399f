using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

// A recorded race: the car (parts and specs), the race time and the car's position and rotation sampled over time.
// Stored as bytes (BinaryWriter), in a file or as a base64 string (multiplayer matches).
public class GhostData {
	public class Sample {
		public float time;
		public Vector3 position;
		public Vector3 rotation;	// euler angles
	}

	const int VERSION = 1;

	public Dictionary<string, int> carData = new Dictionary<string, int>();
	public Blackboard.RaceConfig.CPUSettings specs = new Blackboard.RaceConfig.CPUSettings();
	public float raceTime;
	public List<Sample> samples = new List<Sample>();

	public byte[] ToBytes() {
		MemoryStream stream = new MemoryStream();
		BinaryWriter writer = new BinaryWriter(stream);
		writer.Write(VERSION);
		writer.Write(carData.Count);
		foreach (KeyValuePair<string, int> part in carData) {
			writer.Write(part.Key);
			writer.Write(part.Value);
		}
		writer.Write(specs.speed);
		writer.Write(specs.accel);
		writer.Write(specs.stiffness);
		writer.Write(raceTime);
		writer.Write(samples.Count);
		foreach (Sample sample in samples) {
			writer.Write(sample.time);
			Write(writer, sample.position);
			Write(writer, sample.rotation);
		}
		writer.Flush();
		return stream.ToArray();
	}

	// Null when the bytes are not a ghost.
	public static GhostData FromBytes(byte[] _bytes) {
		try {
			BinaryReader reader = new BinaryReader(new MemoryStream(_bytes));
			if (reader.ReadInt32() != VERSION) {
				return null;
			}
			GhostData data = new GhostData();
			int nParts = reader.ReadInt32();
			for (int i = 0; i < nParts; i++) {
				string part = reader.ReadString();
				data.carData[part] = reader.ReadInt32();
			}
			data.specs = new Blackboard.RaceConfig.CPUSettings(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle());
			data.raceTime = reader.ReadSingle();
			int nSamples = reader.ReadInt32();
			for (int i = 0; i < nSamples; i++) {
				Sample sample = new Sample();
				sample.time = reader.ReadSingle();
				sample.position = Read(reader);
				sample.rotation = Read(reader);
				data.samples.Add(sample);
			}
			return data;
		} catch (EndOfStreamException) {
			return null;
		}
	}

	public static GhostData Load(string _path) {
		return FromBytes(File.ReadAllBytes(_path));
	}

	// Null for an empty or broken string (a match without that ghost).
	public static GhostData LoadFromBase64String(string _base64) {
		if (string.IsNullOrEmpty(_base64)) {
			return null;
		}
		try {
			return FromBytes(Convert.FromBase64String(_base64));
		} catch (FormatException) {
			return null;
		}
	}

	static void Write(BinaryWriter _writer, Vector3 _v) {
		_writer.Write(_v.x);
		_writer.Write(_v.y);
		_writer.Write(_v.z);
	}

	static Vector3 Read(BinaryReader _reader) {
		return new Vector3(_reader.ReadSingle(), _reader.ReadSingle(), _reader.ReadSingle());
	}
}
