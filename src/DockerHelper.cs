/*
 * Writes the Docker build setup for a generated project by copying text templates from the
 * application's base directory into the project's source tree. Setup always writes the backend
 * Dockerfiles and ignore file, then branches on HasReact. With a frontend it adds frontend
 * Dockerfiles, an entry script, a full-stack compose pair and an nginx folder; without one it adds
 * a backend-only compose pair. Backend and frontend Dockerfiles get their SOLUTION_NAME
 * placeholder replaced with ProjectName, while the compose, nginx and ignore templates are copied
 * unchanged. Target folders other than nginx must already exist, because File.WriteAllText does
 * not create directories.
 */
using System;
using System.IO;

namespace Melrinix.X.R2D2;
public class DockerHelper
{
    public string ProjectName { get; init; } = string.Empty;
    public string SourceDirectory { get; init; } = string.Empty;
    public bool HasReact { get; init; }
    /// <summary>
    /// Must match the backend path Program passes to BackendHelper: src/backend when a frontend is
    /// added, src itself otherwise.
    /// </summary>
    public string BackendDirectory => HasReact ? Path.Join(SourceDirectory, "backend") : SourceDirectory;
    public string FrontendDirectory => Path.Join(SourceDirectory, "frontend");

    /// <summary>
    /// Templates are resolved next to the running executable, so the DockerTemplates and
    /// NginxTemplates folders have to ship with it; a missing template makes File.ReadAllText throw
    /// and stops the run.
    /// </summary>
    public static string TemplatesDirectory => AppDomain.CurrentDomain.BaseDirectory;

    public void Setup()
    {
        AddBackendDockerfiles();
        if (HasReact)
        {
            AddFrontendDockerfiles();
            AddDockerComposeFullstack();
            AddNginx();
        }
        else
        {
            AddDockerCompose();
        }
    }

    private void AddNginx()
    {
        var nginx_conf = File.ReadAllText(Path.Join(DockerHelper.TemplatesDirectory, "NginxTemplates", "nginx.conf.tmpl"));
        var nginx_dockerfile = File.ReadAllText(Path.Join(DockerHelper.TemplatesDirectory, "NginxTemplates", "Dockerfile.tmpl"));
        // The nginx folder is the only output folder this class creates itself, so it can be
        // written even though nothing earlier makes it.
        Directory.CreateDirectory(Path.Join(this.SourceDirectory, "nginx"));
        File.WriteAllText(Path.Join(this.SourceDirectory, "nginx", "nginx.conf"), nginx_conf);
        File.WriteAllText(Path.Join(this.SourceDirectory, "nginx", "Dockerfile"), nginx_dockerfile);
    }

    private void AddFrontendDockerfiles()
    {
        this.AddFrontendDockerfile();
        this.AddFrontendDockerfileDev();
        this.AddReactEntryPoint();
        this.AddFrontendDockerIgnore();
    }

    private void AddBackendDockerfiles()
    {
        this.AddDockerfile();
        this.AddDockerfileDev();
        this.AddDotnetDockerIgnore();
    }

    private void AddDockerCompose()
    {
        // The backend-only pair uses the same output names as the full-stack pair, so exactly one
        // docker-compose.yml and one docker-compose.dev.yml end up in src per run.
        CopyDockerCompose("docker-compose.backend.dev.tmpl", "docker-compose.dev.yml");
        CopyDockerCompose("docker-compose.backend.tmpl", "docker-compose.yml");
    }

    private void AddDockerComposeFullstack()
    {
        CopyDockerCompose("docker-compose.dev.tmpl", "docker-compose.dev.yml");
        CopyDockerCompose("docker-compose.tmpl", "docker-compose.yml");
    }

    private void AddDockerfile()
    {
        AddBackendDockerfile("Dockerfile.backend.tmpl", "Dockerfile");
    }

    private void AddDockerfileDev()
    {
        AddBackendDockerfile("Dockerfile.backend.dev.tmpl", "Dockerfile.dev");
    }

    private void AddBackendDockerfile(string templateName, string destFile)
    {
        var dockerfile = File.ReadAllText(Path.Join(DockerHelper.TemplatesDirectory, "DockerTemplates", templateName));
        // Every occurrence of the SOLUTION_NAME placeholder is replaced with the full project
        // name, including any Melrinix.X prefix.
        dockerfile = dockerfile.Replace("SOLUTION_NAME", ProjectName);
        File.WriteAllText(Path.Join(this.BackendDirectory, destFile), dockerfile);
    }

    private void CopyDockerCompose(string templateName, string destFile)
    {
        var dockerCompose = File.ReadAllText(Path.Join(DockerHelper.TemplatesDirectory, "DockerTemplates", templateName));
        File.WriteAllText(Path.Join(this.SourceDirectory, destFile), dockerCompose);
    }

    private void AddFrontendDockerIgnore()
    {
        var dockerignore = File.ReadAllText(Path.Join(DockerHelper.TemplatesDirectory, "DockerTemplates", "dockerignore.react.tmpl"));
        File.WriteAllText(Path.Join(this.FrontendDirectory, ".dockerignore"), dockerignore);
    }

    private void AddReactEntryPoint()
    {
        // The script copies the built React files from /app/build into /var/www/react; the
        // trailing "/." copies the folder's contents rather than the folder itself.
        File.WriteAllText(Path.Join(this.FrontendDirectory, "entrypoint.sh"), "#!/bin/sh\n\ncp -a /app/build/. /var/www/react/");
    }

    private void AddDotnetDockerIgnore()
    {
        var dockerignore = File.ReadAllText(Path.Join(DockerHelper.TemplatesDirectory, "DockerTemplates", "dockerignore.dotnet.tmpl"));
        File.WriteAllText(Path.Join(this.BackendDirectory, ".dockerignore"), dockerignore);
    }

    private void AddFrontendDockerfile()
    {
        AddFrontendDockerfile("Dockerfile.react.tmpl", "Dockerfile");
    }

    private void AddFrontendDockerfileDev()
    {
        AddFrontendDockerfile("Dockerfile.react.dev.tmpl", "Dockerfile.dev");
    }

    private void AddFrontendDockerfile(string templateName, string destFile)
    {
        var dockerfile = File.ReadAllText(Path.Join(DockerHelper.TemplatesDirectory, "DockerTemplates", templateName));
        // Same substitution as the backend Dockerfiles, so frontend templates may also refer to
        // the project name.
        dockerfile = dockerfile.Replace("SOLUTION_NAME", ProjectName);
        File.WriteAllText(Path.Join(this.FrontendDirectory, destFile), dockerfile);
    }
}
