/*
 * A callback takes a plain object; the generic responder casts it to T and calls onChange if set.
 */
using System;
using UnityEngine;

public class ActionDelegate {
  public virtual void Execute(object obj) { }
}

public class ActionDelegateResponder<T> : ActionDelegate {
  public Action<T> onChange;

  public ActionDelegateResponder(Action<T> action) {
    this.onChange = action;
  }

  public override void Execute(object obj) {
    if(onChange != null) {
      onChange((T)obj);
    }
  }
}
