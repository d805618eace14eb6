/*
 * Native ad contract: load it, read its content, pause and resume it, bind it, handle clicks and
 * dispose of it.
 */
using System;

public interface IInMobiNativeAd : IDisposable
{
	void LoadAd();

	string GetContent();

	void Pause();

	void Resume();

	void Bind();

	void Unbind();

	bool HandleClick();
}
