/*
 * Runs an enumerator as a coroutine on the owner and keeps the last value it yielded in result.
 */
using System.Collections;
using UnityEngine;

namespace BC
{
	public class CoroutineWithData<ReturnDataType>
	{
		private IEnumerator target;

		public Coroutine coroutine
		{
			get;
			private set;
		}

		public ReturnDataType result;

		public CoroutineWithData(MonoBehaviour _owner, IEnumerator _target)
		{
			this.target = _target;
			this.coroutine = _owner.StartCoroutine(this.Run());
		}

		private IEnumerator Run()
		{
			while (this.target.MoveNext())
			{
				// Each yielded value is cast to ReturnDataType, so every value the target yields
				// must fit that type. The value is also passed on to Unity as the coroutine's own
				// yield.
				this.result = (ReturnDataType)((object)this.target.Current);
				yield return this.result;
			}
			yield break;
		}
	}
}
