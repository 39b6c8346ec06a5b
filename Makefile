# make check: installs the Debian packages, builds everything and runs all tests under Mono.
# make run: starts JalmeTix on the pseudo-terminal pair of stubs/pty-pair.sh.
# Without a DISPLAY both start Xvfb on :99.
STUBS = stubs/lib/libptyfix.so stubs/lib/libGdi32.so stubs/lib/libshell32.so
UPLOAD ?= $(HOME)/uploads

export MONO_IOMAP = all
export LD_LIBRARY_PATH := $(CURDIR)/stubs/lib
MONO_ENV = LD_PRELOAD=$(CURDIR)/stubs/lib/libptyfix.so
ifeq ($(DISPLAY),)
export DISPLAY := :99
XVFB = (Xvfb :99 -screen 0 1280x1024x24 >/dev/null 2>&1 &); sleep 1;
endif

check: deps build
	$(XVFB) $(MONO_ENV) dotnet test tests/Tests.csproj

deps:
	apt-get update && DEBIAN_FRONTEND=noninteractive apt-get install -y mono-devel libgdiplus xvfb socat gkermit

build: $(STUBS)
	for p in JalmeTix/JalmeTix.csproj examples/*/*.csproj; do dotnet build $$p || exit 1; done

stubs/lib/libptyfix.so: stubs/ptyfix.c
	mkdir -p stubs/lib && gcc -shared -fPIC -o $@ $< -ldl
stubs/lib/libGdi32.so: stubs/gdi32.c
	mkdir -p stubs/lib && gcc -shared -fPIC -o $@ $< -lgdiplus -lm
stubs/lib/libshell32.so: stubs/shell32.c
	mkdir -p stubs/lib && gcc -shared -fPIC -o $@ $<

run: build
	$(XVFB) (stubs/pty-pair.sh &); sleep 1; mkdir -p $(UPLOAD)
	$(MONO_ENV) mono JalmeTix/bin/Debug/net48/JalmeTix.exe /tmp/jalmetix-port 9600 $(UPLOAD)

.PHONY: check deps build run
