/*
 * Holds a user's level, stars and nickname and converts them to and from LitJson data under fixed
 * keys. Subclasses can extend both virtual methods.
 */
using System;
using System.Collections;
using LitJson;
using System.Linq;

public class User
{
	public int level;

	public int stars;

	public string nickName;

	public User() {
		level = 0;
		stars = 0;
		nickName = "游客";
	}

	protected virtual void Encode(JsonData jsonData) {
		jsonData["level"] = level;
		jsonData["stars"] = stars;
		jsonData["nick_name"] = nickName;
	}

	protected virtual void Decode(JsonData jsonData) {
		// A missing key keeps the current value, so partial data leaves the constructor defaults
		// in place.
		level = ((IDictionary)jsonData).Contains("level") ? (int)jsonData["level"] : level;
		stars = ((IDictionary)jsonData).Contains("stars") ? (int)jsonData["stars"] : stars;
		nickName = ((IDictionary)jsonData).Contains("nick_name") ? (string)jsonData["nick_name"] : nickName;
	}
}
