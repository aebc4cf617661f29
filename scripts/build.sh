#!/bin/bash
# Builds the web application (into 001_WebSite/src/WebSite/bin) and the SQL Server stand-in.
set -e
cd "$(dirname "$0")/.."
dotnet build 001_WebSite/src/WebSite/WebSite.csproj -c Release -nologo -v q
dotnet build stubs/SqlServer/SqlServer.csproj -c Release -nologo -v q
