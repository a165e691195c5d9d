/*
 * Base type for objects that fill their own fields from one XML node.
 */
using System.Xml;

namespace PRIVIVAN
{
	namespace Model
	{
		public abstract class AbstractLoadableFromNode
		{
			public abstract void LoadFromNode(XmlNode node);
		}
	}
}
