/*
 * Lets XML table rows report their typed key through a method.
 */
namespace Zenbenia {
	namespace Xml {
		public interface IGXMLTableKey <TYPE_KEY> {
			TYPE_KEY	GetKeyValue();
		}
	}
}
