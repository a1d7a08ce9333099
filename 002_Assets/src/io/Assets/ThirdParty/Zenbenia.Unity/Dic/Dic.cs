using System.Collections.Generic;

/**
 * 字典. 项目中所有的 Key-Value 表都使用这个类
 * Add / ContainsKey / TryGetValue / Remove / Clear / Count / Keys / Values / 索引器 / foreach(KeyValuePair)
 * 与 Dictionary 相同: 取不存在的 Key 会抛出异常, 所以调用方先用 ContainsKey 检查
 */
public class Dic<TYPE_KEY, TYPE_VALUE> : Dictionary<TYPE_KEY, TYPE_VALUE>
{
	/**
     * constructor
     */
	public Dic ()
	{
	}
}
