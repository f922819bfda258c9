/*
 * Holds a fixed display name and code. ToString returns the code, not the name. Equals treats two
 * pairs as equal when both strings match by value.
 */
namespace iQSAsst
{
	/// <summary>
	/// 名称Code对
	/// </summary>
    public class NameCodePair
    {
        // 内部名称
        private string in_name;
        // 内部的 Code
        private string in_code;

        // 构造函数
        public NameCodePair(string Name, string Id)
        {
            // 设置内部的变量
            in_name = Name;
            // Null values are stored as given; because string == handles null, two pairs with null
            // fields still compare equal.
            in_code = Id;
        }

        // 获取名字
        public string Name
        {
            get
            {
                // 返回名称
                return in_name;
            }
        }

        // 获取 Code
        public string Id
        {
            get
            {
                // 返回Code
                return in_code;
            }
        }

        // 用字符形式输出
        public override string ToString()
        {
            // 返回Code
            return in_code;
        }

        // 判断是否是相同对象
        public override bool Equals(object obj)
        {
            // 判断对象是否存在
            if ((obj is NameCodePair))
            {
                // 转换对象
                NameCodePair oCodePair = (NameCodePair)obj;
                // 判断Code和名称是否相同
                if ((oCodePair.in_code == in_code) &&
                    (oCodePair.in_name == in_name))
                {
                    // 相同返回
                    return true;
                }
            }

            // 不等返回
            return false;
        }
    }
}
