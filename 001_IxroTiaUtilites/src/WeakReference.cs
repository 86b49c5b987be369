/*
 * A typed wrapper over System.WeakReference that lets the target be garbage-collected while held.
 * Target is cast to T, and serialization goes straight to the inner reference.
 */
using System;
using System.Runtime.Serialization;

namespace IxroTia.Utilites
{
	public class WeakReference<T> : ISerializable
	{
		private readonly WeakReference _reference = null;
		 
		public WeakReference(T target)
		{
			_reference = new WeakReference(target);
		}

		public void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			_reference.GetObjectData(info, context);
		}

		public bool IsAlive
		{
			get
			{
				return _reference.IsAlive;
			}
		}

		public bool TrackResurrection
		{
			get
			{
				return _reference.TrackResurrection;
			}
		}

		public T Target
		{
			get
			{
				// A collected target reads back as null. Check for null before using it.
				return (T)_reference.Target;
			}	
			set
			{
				_reference.Target = value;
			}
		}
	}
}
