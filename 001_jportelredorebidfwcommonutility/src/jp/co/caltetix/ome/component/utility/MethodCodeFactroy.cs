using System;
using System.Collections.Generic;
using System.Text;
using System.Reflection;

namespace jp.co.caltetix.ome.component.utility
{
	/// <summary>
	/// メソッドコードを出力するためのクラス
	/// </summary>
	public class MethodCodeFactroy
	{
		/// <summary>
		/// Maps "name,Type1,Type2" to a three-digit code such as "001".
		/// </summary>
		internal Dictionary<string, string> methodCodeMap = null;
		
		/// <summary>
		/// Shared cache with one factory per type, used only by GetInstance, which is synchronized.
		/// </summary>
		internal static Dictionary<Type, MethodCodeFactroy> factoryMap = new Dictionary<Type, MethodCodeFactroy>();

		/// <summary>
		/// メソッドコード生成ファクトリクラスのコンストラクタです。
		/// </summary>
		/// <param name="argClass">メソッドのコードを生成するクラス</param>
		internal MethodCodeFactroy(Type argClass)
			: this(argClass, 1000)
		{
			
		}
		
		/// <summary>
		/// メソッドコード生成ファクトリクラスのコンストラクタです。
		/// 生成するコードの値がmethodMaxに達すると、
		/// それ以降のメソッドにはコードを設定しません。
		/// </summary>
		/// <param name="argClass">メソッドのコードを生成するクラス</param>
		/// <param name="methodMax">コードの上限値</param>
		internal MethodCodeFactroy(Type argClass, int methodMax)
		{
			// DeclaredOnly leaves out inherited methods, so codes depend only on what the type
			// itself declares.
			MethodInfo[] methodInfos = argClass.GetMethods(
				BindingFlags.DeclaredOnly |
				BindingFlags.NonPublic |
				BindingFlags.Instance |
				BindingFlags.Static |
				BindingFlags.Public
			);
			List<string> publicKeys  = new List<string>();
			List<string> protectKeys = new List<string>();
			List<string> defaultKeys = new List<string>();
			List<string> privateKeys = new List<string>();
			foreach (MethodInfo method in methodInfos)
			{
				string name = method.Name;
				
				// Only the short type names go into the key, so overloads that differ only by
				// namespace produce the same key and Add throws below.
				Type[] paramTypes = Type.EmptyTypes;
				List<Type> paramTypeList = new List<Type>();
				foreach (ParameterInfo param in method.GetParameters())
				{
					Type paramType = param.ParameterType;
					paramTypeList.Add(paramType);
				}
				paramTypes = paramTypeList.ToArray();
				string key = GetMapKey(name, paramTypes);
				
				// A method that is neither public, internal nor private is grouped as protected;
				// protected internal passes the IsAssembly test and lands in the internal group.
				if(method.IsPublic)
				{
					publicKeys.Add(key);
				}
				else if(method.IsAssembly)
				{
					defaultKeys.Add(key);
				}
				else if(method.IsPrivate)
				{
					privateKeys.Add(key);
				}
				else
				{
					protectKeys.Add(key);
				}
			}
			// Each group is sorted by key using culture-aware string comparison. Adding or
			// renaming a method can shift the codes of every method after it.
			publicKeys.Sort();
			protectKeys.Sort();
			defaultKeys.Sort();
			privateKeys.Sort();
			
			// Group order is public, protected, internal, then private, so codes follow visibility
			// first and name second.
			List<string> keys = new List<string>();
			keys.AddRange(publicKeys);
			keys.AddRange(protectKeys);
			keys.AddRange(defaultKeys);
			keys.AddRange(privateKeys);
			
			int count = 1;
			methodCodeMap = new Dictionary<string, string>();
			foreach(string key in keys)
			{
				methodCodeMap.Add(key, count.ToString("D3"));
				count++;
				// count is tested after the increment, so with the default limit of 1000 the codes
				// run "001" to "999" and any later methods get no code.
				if(count >= methodMax)
				{
					break;
				}
			}
		}
		
		/// <summary>
		/// メソッドコードを出力するファクトリのインスタンスを、
		/// メソッドを定義したクラスから取得します。
		/// インスタンスが生成されていない場合はインスタンスを新規に
		/// 作成します。
		/// </summary>
		/// <param name="argClass">メソッドのコードを生成する元となったクラス</param>
		/// <returns>メソッドコード生成ファクトリのインスタンスを返します</returns>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
		public static MethodCodeFactroy GetInstance(Type argClass)
		{
			MethodCodeFactroy factory = null;
			// Check and insert are separate steps, so calls are synchronized.
			if(factoryMap.ContainsKey(argClass))
			{
				factory = factoryMap[argClass];
			}
			else
			{
				factory = new MethodCodeFactroy(argClass);
				factoryMap.Add(argClass, factory);
			}
			return factory;
		}
		
		/// <summary>
		/// 指定したメソッドに設定されているメソッドコードを返します。
		/// </summary>
		/// <param name="argMethodName">取得するメソッドコードに設定されたメソッド名</param>
		/// <param name="argClasses">取得するメソッドコードに設定された引数リスト</param>
		/// <returns>
		/// メソッドコード（3桁で表現された文字列）を戻り値として返します
		/// マッピングが存在しない場合は<c>null</c>を返します。
		/// </returns>
		public string GetCode(string argMethodName, Type[] argClasses)
		{
			string key = GetMapKey(argMethodName, argClasses);
			// Returns null for methods left without a code by the limit and for keys that do not
			// match, such as full type names.
			if(methodCodeMap.ContainsKey(key))
			{
				return methodCodeMap[key];
			}
			else
			{
				return null;
			}
		}
		
		/// <summary>
		/// 指定したクラスに含まれるすべてのメソッドとそのメソッドに対応したコードが含まれたマップを取得します。<br/>
		/// マップは以下のルールに従って生成されています。<br/>
		/// ルール①メソッド名はPublic、Protected、Default、Private毎にソートされ、<br/>
		/// 返却されるコードのマップに含まれます。<br/>
		/// ルール②メソッドコードは1000までの数を3桁の文字列で表現されます。<br/>
		/// ルール③メソッドコードのマップにはメソッド名をソートした順番で記述された順序になります。<br/>
		/// <br/>
		/// 結果として返却されるマップに含まれるメソッドの定義順はPublic、Protected、Default、Privateの順になり
		/// それぞれの修飾詞の中ではメソッド名をソートしたものでマップが生成されます。<br/>
		/// </summary>
		/// <returns>
		/// 現在のオブジェクトに含まれるすべてのメソッドとそのメソッドに対応したコードの
		/// マップ。<br/>
		/// キー名は以下のルールに従って決定されます。<br/>
		/// キー名:{メソッド名},{全引数分の型名(カンマ区切り)}<br/>
		/// <br/>
		/// 例）
		/// public void sample(int a, string b, double c)
		/// private void test()
		/// とあるクラスが定義されていた場合、以下のマップが返却されます。<br/>
		/// -----
		/// ｜sample,Int32,String,Double   ｜  001
		/// ｜test                      ｜  002
		/// -----
		/// </returns>
		public Dictionary<string, string> GetCodeMap()
		{
			return methodCodeMap;
		}
		
		/// <summary>
		/// マップのキーを作成するメソッド
		/// </summary>
		/// <param name="argMethodName">メソッド名</param>
		/// <param name="argClasses">引数情報</param>
		/// <returns>作成されたキー</returns>
		internal string GetMapKey(string argMethodName, Type[] argClasses)
		{
			Type[] paramters = argClasses;
			// A null argument list is treated like an empty one, giving just the method name, for
			// example "test".
			if(paramters == null)
			{
				paramters = new Type[0];
			}
			StringBuilder buf = new StringBuilder();
			buf.Append(argMethodName);
			foreach(Type argument in paramters)
			{
				buf.Append(",");
				buf.Append(argument.Name);
			}
			return buf.ToString();
		}
	}
}
