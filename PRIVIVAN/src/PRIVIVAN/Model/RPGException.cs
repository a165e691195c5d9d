/*
 * Game-rule error raised for refused actions such as missing money or items, and can carry extra
 * objects in data next to its message.
 */
using System;

namespace PRIVIVAN.Model {
	public class RPGException : Exception
	{
		public RPGException(): base() {}
		public RPGException(string message) : base(message) {
		}
		
		public RPGException(string message, object[] _data) : base(message) {
			data = _data;
		}
		
		public RPGException(string message, Exception innerException) : base(message, innerException) {
		}
		
		public object[] data;
	}
} // ns PRIVIVAN.Model
