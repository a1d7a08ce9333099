/*
 * Parses a formula string once into a tree of stack objects, then evaluates it against a context
 * object on each Caculate call. Parse and ParseOperand walk the string through a shared index.
 * Each parenthesis level becomes a flat list of operand and operator stacks, and each group or
 * unary minus is nested as a list stack. Caculate walks a list left to right, folding * and / into
 * a pending term and + and - into a running total; list operands recurse through GetValue. Every
 * stack comes from the virtual CreateInstance factories, so a subclass supplies variables by
 * overriding CreateInstance(string) and GetValue, while this non-generic class keeps the base
 * behaviour, where any token that is not a number evaluates to 0.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Zenbenia.Util
{
	/**
     * 计算式 (没有计算对象)
     * ex. "Quality*2+10"
     */
	public class GFomulaString : GFomulaString<object>
	{
		public GFomulaString(string s_fomula) : base(s_fomula) {}
		protected GFomulaString(int i_stack_type, int i_calc_type) : base(i_stack_type, i_calc_type) {}
		protected GFomulaString(byte i_calc_type) : base(i_calc_type) {}
		protected GFomulaString(double d) : base(d) {}
		protected GFomulaString(List<GFomulaString<object>> arr) : base(arr) {}
	}

	/**
     * 计算式. 字符串被分解为 stack 的列表, 对计算对象 T 计算结果
     * ex. "(Dps/60*30/2", "Dps*1.5+Tech*(Lv+10)/100", "-Def*2"
     *
     * 语法:
     *  - 数值       : 1, 60, 1.5
     *  - 变量       : 英文/数字/_ 组成的名称 (Dps, Quality ...). 由继承类的 CreateInstance(string) 变成 stack,
     *                 其值由继承类的 GetValue(T) 提供 (stack_type == STACK_VALUE)
     *  - 运算符     : + - * /  (* / 优先), 单项 - +
     *  - 括号       : ( ) 没有关闭的 ( 到字符串的末尾为止
     *
     * 每个 stack 都由 CreateInstance(...) 生成, 所以列表里都是继承类的实例.
     */
	public class GFomulaString<T>
	{
		/** stack 种类 */
		public const int STACK_NONE		= 0;
		/** 变量 (继承类 GetValue 提供数值) */
		public const int STACK_VALUE	= 1;
		/** 数值 */
		public const int STACK_NUMBER	= 2;
		/** 运算符 */
		public const int STACK_CALC		= 3;
		/** 计算式 (stack 的列表) */
		public const int STACK_LIST		= 4;

		/** 运算符种类 */
		public const byte CALC_NONE		= 0;
		public const byte CALC_ADD		= 1;
		public const byte CALC_SUB		= 2;
		public const byte CALC_MUL		= 3;
		public const byte CALC_DIV		= 4;

		/** stack 种类 */
		protected readonly int stack_type;
		/** 运算符种类 (stack_type == STACK_CALC) */
		protected readonly byte calc_type;
		/** 数值 (stack_type == STACK_NUMBER) */
		protected readonly double value;
		/** 下级 stack 的列表 (stack_type == STACK_LIST) */
		protected List<GFomulaString<T>> _stacks;

		/**
         * 解析计算式
         * @param s_fomula 计算式
         */
		public GFomulaString(string s_fomula)
		{
			stack_type = STACK_LIST;
			int idx = 0;
			// Parse runs inside the base constructor, so CreateInstance overrides are called
			// before a derived constructor body has run and must not rely on state it sets. A null
			// formula parses as empty and evaluates to 0.
			_stacks = Parse(s_fomula ?? string.Empty, ref idx);
		}

		/**
         * 指定种类. 继承类用 (STACK_VALUE, 0) 作为变量
         */
		protected GFomulaString(int i_stack_type, int i_calc_type)
		{
			stack_type = i_stack_type;
			calc_type = (byte)i_calc_type;
		}

		/**
         * 运算符
         */
		protected GFomulaString(byte i_calc_type)
		{
			stack_type = STACK_CALC;
			calc_type = i_calc_type;
		}

		/**
         * 数值
         */
		protected GFomulaString(double d)
		{
			stack_type = STACK_NUMBER;
			value = d;
		}

		/**
         * 计算式 (stack 的列表)
         */
		protected GFomulaString(List<GFomulaString<T>> arr)
		{
			stack_type = STACK_LIST;
			_stacks = arr;
		}

		/**
         * 由名称或数值字符串生成 stack. 继承类提供变量
         */
		protected virtual GFomulaString<T> CreateInstance(string s)
		{
			double d = 0;
			// On a failed parse TryParse leaves d at 0, so a name such as Quality becomes the
			// number 0 unless a subclass overrides this.
			double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out d);
			return new GFomulaString<T>(d);
		}

		/**
         * 由 stack 的列表生成 stack (括号)
         */
		protected virtual GFomulaString<T> CreateInstance(List<GFomulaString<T>> arr)
		{
			return new GFomulaString<T>(arr);
		}

		/**
         * 生成运算符 stack
         */
		protected virtual GFomulaString<T> CreateInstance(byte i_calc_type)
		{
			return new GFomulaString<T>(i_calc_type);
		}

		/**
         * 这个 stack 的值. 继承类提供变量 (STACK_VALUE) 的值
         */
		public virtual double GetValue(T c)
		{
			switch(stack_type)
			{
			case STACK_NUMBER:
				return value;
			case STACK_LIST:
				return Caculate(c);
			}
			// Operator stacks, and variable stacks in this base class, read as 0.
			return 0;
		}

		/**
         * 没有计算对象时的计算
         */
		public double Caculate()
		{
			return Caculate(default(T));
		}

		/**
         * 对计算对象计算结果
         */
		public double Caculate(T c)
		{
			if(_stacks == null)
			{
				// A number or variable stack evaluates itself; a list stack built from a null list
				// gives 0.
				return stack_type == STACK_LIST ? 0 : GetValue(c);
			}

			double total = 0;		// + - 的结果
			byte calc_add = CALC_ADD;	// total 和 term 之间的运算符
			double term = 0;		// * / 的结果
			byte calc_mul = CALC_NONE;	// term 和下一个数值之间的运算符
			bool hasTerm = false;

			// Trace of "2+3*4" as [2, +, 3, *, 4]: term becomes 2, + folds total to 2, term
			// becomes 3, * is remembered, 4 makes term 12, and the final Apply gives 14.
			for(int i = 0, count = _stacks.Count; i < count; i++)
			{
				GFomulaString<T> st = _stacks[i];
				if(st.stack_type == STACK_CALC)
				{
					switch(st.calc_type)
					{
					case CALC_ADD:
					case CALC_SUB:
						// Closes the current term: the previous + or - applies it to total, then
						// the term state resets for the next operand.
						total = Apply(total, calc_add, term);
						calc_add = st.calc_type;
						term = 0;
						hasTerm = false;
						calc_mul = CALC_NONE;
						break;
					case CALC_MUL:
					case CALC_DIV:
						calc_mul = st.calc_type;
						break;
					}
					continue;
				}

				double v = st.GetValue(c);
				// An operand with no pending * or / replaces term, so the list [2, 3] parsed from
				// "2 3" gives 3.
				term = (hasTerm && calc_mul != CALC_NONE) ? Apply(term, calc_mul, v) : v;
				hasTerm = true;
				calc_mul = CALC_NONE;
			}
			// A trailing operator changes nothing, so "2*" returns 2; an empty list returns 0.
			return Apply(total, calc_add, term);
		}

		private static double Apply(double v1, byte i_calc_type, double v2)
		{
			switch(i_calc_type)
			{
			case CALC_ADD: return v1 + v2;
			case CALC_SUB: return v1 - v2;
			case CALC_MUL: return v1 * v2;
			// Plain double division: dividing by 0 yields infinity or NaN rather than throwing.
			case CALC_DIV: return v1 / v2;
			}
			return v2;
		}

		/**
         * 解析到 ')' 或字符串末尾
         */
		private List<GFomulaString<T>> Parse(string s, ref int idx)
		{
			List<GFomulaString<T>> list = new List<GFomulaString<T>>();
			bool isWaitValue = true;	// 下一个应该是数值 (不是运算符)

			while(idx < s.Length)
			{
				char ch = s[idx];
				if(char.IsWhiteSpace(ch))
				{
					idx++;
					continue;
				}
				if(ch == ')')
				{
					idx++;
					// The ')' is consumed here, so the enclosing ParseOperand resumes after it; at
					// top level a ')' ends parsing and the rest of the string is ignored.
					break;
				}

				byte i_calc = ToCalcType(ch);
				// An operator character counts as binary only right after an operand; otherwise +
				// and - fall through to ParseOperand as signs.
				if(i_calc != CALC_NONE && !isWaitValue)
				{
					idx++;
					list.Add(CreateInstance(i_calc));
					isWaitValue = true;
					continue;
				}
				// For example "*2" parses as just 2.
				if(i_calc == CALC_MUL || i_calc == CALC_DIV)
				{
					// 没有数值的 * / 忽略
					idx++;
					continue;
				}

				GFomulaString<T> st = ParseOperand(s, ref idx);
				if(st != null)
				{
					list.Add(st);
					isWaitValue = false;
				}
			}
			return list;
		}

		/**
         * 解析一个数值, 变量, 或括号. 单项 - 也在这里处理 (ex. "2*-(Lv+1)")
         */
		private GFomulaString<T> ParseOperand(string s, ref int idx)
		{
			while(idx < s.Length && char.IsWhiteSpace(s[idx]))
			{
				idx++;
			}
			if(idx >= s.Length)
			{
				return null;
			}

			char ch = s[idx];
			if(ch == '(')
			{
				idx++;
				// The nested Parse stops after the matching ')' or at the end of the string, which
				// is how an unclosed ( runs to the end.
				return CreateInstance(Parse(s, ref idx));
			}
			if(ch == '-' || ch == '+')
			{
				idx++;
				GFomulaString<T> operand = ParseOperand(s, ref idx);
				// Unary + adds nothing; a sign with nothing after it yields null and is dropped.
				if(operand == null || ch == '+')
				{
					return operand;
				}
				// Unary minus becomes the group (0 - operand), so it binds to one operand:
				// "-Def*2" evaluates as (0-Def)*2.
				List<GFomulaString<T>> arr = new List<GFomulaString<T>>();
				arr.Add(CreateInstance("0"));
				arr.Add(CreateInstance(CALC_SUB));
				arr.Add(operand);
				return CreateInstance(arr);
			}
			if(ch == ')')
			{
				return null;
			}

			int start = idx;
			while(idx < s.Length)
			{
				char c = s[idx];
				// A name or number runs until whitespace, a parenthesis or an operator character,
				// so a dot and its digits stay in one token, as in 1.5.
				if(char.IsWhiteSpace(c) || c == '(' || c == ')' || ToCalcType(c) != CALC_NONE)
				{
					break;
				}
				idx++;
			}
			return CreateInstance(s.Substring(start, idx - start));
		}

		private static byte ToCalcType(char ch)
		{
			switch(ch)
			{
			case '+': return CALC_ADD;
			case '-': return CALC_SUB;
			case '*': return CALC_MUL;
			case '/': return CALC_DIV;
			}
			return CALC_NONE;
		}
	}
}
