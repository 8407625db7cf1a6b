/*
 * Serializable data types for update manifests: VersionManifest pairs each live server, resource,
 * package, version and project URL with a test counterpart, adds per-platform download links and
 * the version reported to the server. ProjectManifest holds a version plus an asset list, each
 * entry carrying a file name, an MD5 string and two size fields.
 */
using System;
using UnityEngine;

#region VersionManifest
[Serializable]
public class VersionManifest
{
    public string WebServerUrl; // 外网版服务器地址
    public string WebServerTestUrl; // 内网版服务器地址

    public string ResourceBaseUrl; // 资源服务器基础地址
    public string ResourceBaseTestUrl; // 资源服务器基础地址（测试服）

    public string PackageUrl; // 整包下载路径
    public string PackageTestUrl; // 整包下载路径（测试）

    public string RemoteVersionUrl; // 版本文件目录
    public string RemoteVersionTestUrl; // 版本文件目录（测试服）

    public string RemoteProjectUrl; // 项目文件目录
    public string RemoteProjectTestUrl; // 项目文件目录（测试服）

    public string BigUpdateIosUrl;      // Ios下载地址
    public string BigUpdateAndroidUrl;  // Android下载地址

    /// <summary>
    /// 版本号（返回给服务器的版本号）
    /// </summary>
    public string Version;
}
#endregion

#region ProjectManifest
[Serializable]
public class ProjectManifest
{
    public string Version;
    public ManifestAsset[] Assets;
}

[Serializable]
public class ManifestAsset
{
    public string FileName;
    public string Md5;
    public int FileSize;
    public int FileSize2;
}
#endregion
