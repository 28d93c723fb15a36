# GarmeNix launcher: 系统优化 window. `make test` builds and runs the tests, `make run` starts the window.
STUBS := $(CURDIR)/stubs
EXE := src/apps/launcher/bin/Debug/net48/Launcher.exe
WITH_STUBS := PATH="$(STUBS):$$PATH" LD_LIBRARY_PATH="$(STUBS)$${LD_LIBRARY_PATH:+:$$LD_LIBRARY_PATH}"

.PHONY: stubs test run

stubs:
	gcc -shared -fPIC -o stubs/libshell32.so stubs/shell32.c

# The clean-temp job empties the temp folder: TMPDIR and HOME point at fresh scratch folders.
test: stubs
	dotnet build tests/Launcher.Tests
	scratch=$$(mktemp -d) && mkdir -p $$scratch/tmp $$scratch/home $$scratch/Windows/Temp $$scratch/Windows/Prefetch && \
	xvfb-run -a env TMPDIR=$$scratch/tmp HOME=$$scratch/home DOTNET_CLI_HOME="$$HOME" SystemRoot=$$scratch/Windows $(WITH_STUBS) \
		dotnet test --no-build tests/Launcher.Tests

run: stubs
	dotnet build src/apps/launcher/Launcher.csproj
	mkdir -p stubs/Windows/Temp stubs/Windows/Prefetch
	$(WITH_STUBS) SystemRoot="$${SystemRoot:-$(STUBS)/Windows}" mono $(EXE)
