/*
 * Lets JSON table rows expose a typed key through a property.
 */
namespace Zenbenia.Json {
	public interface IGJSTableKey <TYPE_KEY> {
		TYPE_KEY tableKey { get; }
	}
}
