/*
 * Player identity made of an objectId and a Facebook id, with conversion to and from a Hashtable.
 * Facebook data is fetched lazily and cached. Callers that ask while a fetch is in progress join
 * one event, so only one request is made. User names fall back to a "guest_" label built from the
 * objectId, and callers can choose to get "You" for the local match user.
 */
using System.Collections;
using UnityEngine;
using JsonFx.Json;

public class User {
  public string objectId;
  public string facebookId;
  private IFacebook.FriendData facebookData;

  public delegate void OnFacebookDataRetrieved(IFacebook.FriendData _data);
  private event OnFacebookDataRetrieved onFacebookDataRetrievedEvent;

  public delegate void OnUserNameRetrieved(string _name);
  public delegate void OnImageURLRetrieved(string _imageURL);

  public User() {

  }

  public User(string _objectId, string _facebookId) {
    objectId = _objectId;
    facebookId = _facebookId;
  }

  /// <summary>
  /// A null table yields a User whose fields are null.
  /// </summary>
  public static User Decode(Hashtable _table) {
    User user = new User();
    if(_table != null) {
      user.objectId = (string)_table["objectId"];
      user.facebookId = (string)_table["facebookId"];
    }
    return user;
  }

  public Hashtable Encode() {
    Hashtable table = new Hashtable();
    table["objectId"] = objectId;
    table["facebookId"] = facebookId;
    return table;
  }

  /// <summary>
  /// If data is cached, or there is no Facebook id, the callback runs at once with the cached
  /// value, which may be null. The first caller starts the fetch, and later callers are added to
  /// the event. On success, every queued callback gets the data and the event is cleared, so the
  /// next caller reads the cache.
  /// </summary>
  public void GetFacebookData(OnFacebookDataRetrieved _onFacebookDataRetrieved){
    if(facebookData == null && facebookId != null && facebookId != string.Empty){
      if(onFacebookDataRetrievedEvent == null){
        onFacebookDataRetrievedEvent += _onFacebookDataRetrieved;

        BravoFacebookManager.RetrieveUserInfo(facebookId, (IFacebook.FriendData _friend) => {
          facebookData = _friend;
          if(onFacebookDataRetrievedEvent != null) {
            onFacebookDataRetrievedEvent(_friend);
            onFacebookDataRetrievedEvent = null;
          }
        }, (string _error) => {
          if(_onFacebookDataRetrieved != null) {
            onFacebookDataRetrievedEvent(null);
            onFacebookDataRetrievedEvent = null;
          }
        });
      }
      else {
        onFacebookDataRetrievedEvent += _onFacebookDataRetrieved;
      }
    }
    else {
      _onFacebookDataRetrieved(facebookData);
    }
  }

  public void SetFacebookData(IFacebook.FriendData _facebookData){
    facebookData = _facebookData;
  }

  public void GetUserName(OnUserNameRetrieved _onUserNameRetrieved) {
    GetFacebookData((IFacebook.FriendData friend) => {
      if(friend != null) {
        _onUserNameRetrieved(friend.name);
      }
      else {
        if(string.IsNullOrEmpty(objectId)) {
          _onUserNameRetrieved("?");
        }
        else {
          // For example, objectId "abcdef12" gives "guest_abcd", and "ab" gives "guest_ab".
          _onUserNameRetrieved("guest_" + (objectId.Length > 4 ? objectId.Substring(0, 4) : objectId));
        }
      }
    });
  }

  public void GetUserName (bool _checkYou, OnUserNameRetrieved _onUserNameRetrieved) {
    // Compares against the objectId of the user in the current asynchronous match info.
    if(_checkYou && Blackboard.Instance.assynchMatchInfo.user.objectId == objectId) {
      _onUserNameRetrieved("You");
    } else {
      GetUserName(_onUserNameRetrieved);
    }
  }

  public void GetImageURL(OnImageURLRetrieved _onImageURLRetrieved){
    GetFacebookData((IFacebook.FriendData friend) => {
      if(friend != null) {
        _onImageURLRetrieved(friend.pictureURL);
      }
      else {
        // Without Facebook data, the callback receives an empty string instead of null.
        _onImageURLRetrieved(string.Empty);
      }
    });
  }
}
